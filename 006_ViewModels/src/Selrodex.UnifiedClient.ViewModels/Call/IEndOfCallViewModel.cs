/*
 * Defines the end-of-call notes contract, with notifications typed by
 * EndOfCallNotesNotificationCode. It exposes the current collection, the call details and the
 * notes result. It also carries flags for fetching, lock and dialog state, and commands to request
 * a lock, submit notes and reset.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IEndOfCallViewModel : IViewModelBase<EndOfCallNotesNotificationCode>
    {
        bool CallSummarizationEnabled { get; }
        KnowledgeCollectionDM CurrentCollection { get; }
        CallKnowledgeItemDM CurrentCallDetails { get; }
        EndOfCallNotesResultDM CurrentEndOfCallNotes { get; }
        IAsyncRelayCommand RequestEndOfCallNotesLockCommand { get; }
        IAsyncRelayCommand SubmitNotesCommand { get; }
        bool EndOfCallNotesEnabled { get; }
        bool FetchingCurrentNotes { get; }
        bool FetchingLock { get; }
        bool HasLock { get; }
        /// <summary>
        /// Notes is the only settable member of this interface.
        /// </summary>
        string Notes { get; set; }
        bool ShowEndOfCallDialog { get; }
        bool RequestedAccess { get; }
        bool ShowOnlyEndOfCallNotes { get; }
        IAsyncRelayCommand ResetCommand { get; }
    }
}
