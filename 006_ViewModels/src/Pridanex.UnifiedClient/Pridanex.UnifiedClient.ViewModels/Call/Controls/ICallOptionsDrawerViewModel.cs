/*
 * Read-only state for the call options drawer: active collection name, meeting and its id, and
 * caption, invite-sharing and participant-list flags.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICallOptionsDrawerViewModel : INotifyPropertyChanged
{
    string ActiveCallCollectionName { get; }

    bool IsClosedCaptionsEnabled { get; }

    MeetingDM Meeting { get; }

    string MeetingId { get; }

    bool CanShareMeetingInvite { get; }

    bool IsParticipantsListFeatureEnabled { get; }
}
