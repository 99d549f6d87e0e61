using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// Data Model of MeetingGuestMode enum
/// <see cref="MeetingGuestMode"/>
/// </summary>
public enum MeetingGuestsAllowedDM
{
    Disabled,
    AlwaysAllowed,
    DefaultEnabled,
    DefaultDisabled
}
