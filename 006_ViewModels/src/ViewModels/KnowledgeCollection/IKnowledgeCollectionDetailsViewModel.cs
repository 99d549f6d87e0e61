/*
 * Extends the shared collection contract with a notification code type and a raiser, upload and
 * summary state, a report-in-progress flag, and async commands to generate a report from a string
 * and save the summary.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

/// <summary>
/// ViewModel for the KnowledgeCollectionDetails page
/// </summary>
public interface IKnowledgeCollectionDetailsViewModel : IBaseKnowledgeCollectionViewModel,
    IViewModelBase<KnowledgeCollectionNotificationCodeDM>, INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    public bool UploadToSharepoint { get; set; }
    public string? Summary { get; set; }
    public bool ReportInProgress { get; }
    public bool CanUpload { get; }

    public IAsyncRelayCommand<string> GenerateReportCommand { get; }
    public IAsyncRelayCommand UpdateSummaryCommand { get; }
}
