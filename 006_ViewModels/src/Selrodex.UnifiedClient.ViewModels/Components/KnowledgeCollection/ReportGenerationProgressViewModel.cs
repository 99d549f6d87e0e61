/*
 * Tracks whether a report is being generated by listening on the messenger service for report
 * generation messages and setting one observable flag that views can bind to. Registration happens
 * in the constructor, so the flag follows every such message sent after construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;

using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class ReportGenerationProgressViewModel : ViewModelBase, IReportGenerationProgressViewModel
{
    #region Fields
    [ObservableProperty]
    private bool _processingInProgress;

    private readonly IMessengerService _messengerService;
    #endregion Fields

    public ReportGenerationProgressViewModel(IMessengerService messengerService)
    {
        _messengerService = messengerService;
        RegisterEvents();
    }

    #region Messenger events
    private void RegisterEvents()
    {
        _messengerService.Register<ReportGenerationMessage>(this, HandleReportGenerationMessage);
    }

    private void HandleReportGenerationMessage(object o, ReportGenerationMessage message)
    {
        // A started message sets the flag, finished and error both clear it, and any other message
        // type leaves it as it is.
        if (message.Type == ReportGenerationMessageType.ReportStarted)
        {
            ProcessingInProgress = true;
        }
        else if (message.Type == ReportGenerationMessageType.ReportFinished)
        {
            ProcessingInProgress = false;
        }
        else if (message.Type == ReportGenerationMessageType.ReportError)
        {
            ProcessingInProgress = false;
        }
    }
    #endregion Messenger events
}
