/*
 * Call-transcript contract with notifications typed by CallTranscriptNotificationCodeDM.
 * KnowledgeCollectionId, ServerCallId and ParticipantUserIds are settable inputs. Commands query
 * summary and transcript status and load the transcript, and UpdateSummaryCommand takes a string.
 * Summary is a list of strings, while Loaded, CanEditSummary and both status values are read-only.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.CallTranscript;

namespace Selrodex.UnifiedClient.ViewModels.CallTranscript
{
    public interface ICallTranscriptViewModel : IViewModelBase<CallTranscriptNotificationCodeDM>
    {
        string KnowledgeCollectionId { get; set; }
        bool Loaded { get; }
        string ServerCallId { get; set; }
        List<string> Summary { get; }
        List<string> ParticipantUserIds { get; set; }
        CallTranscriptSummaryStatus SummaryAvailabilityStatus { get; }
        bool CanEditSummary { get; }
        Models.CallTranscript.CallTranscript Transcript { get; }
        CallTranscriptStatus TranscriptAvailabilityStatus { get; }
        IAsyncRelayCommand GetSummaryStatusCommand { get; }
        IAsyncRelayCommand<string> UpdateSummaryCommand { get; }
        IAsyncRelayCommand GetTranscriptStatusCommand { get; }
        IAsyncRelayCommand LoadTranscriptCommand { get; }
    }
}
