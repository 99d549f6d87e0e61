/*
 * Extends the shared collection contract with notifications, an observable list of timeline
 * entries, and a filter that only changes through SetTimelineFilterCommand.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionTimelineViewModel : IBaseKnowledgeCollectionViewModel,
    IViewModelBase<KnowledgeCollectionNotificationCodeDM>, INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    KnowledgeCollectionTimelineFilters TimelineFilter { get; }
    ObservableCollection<KnowledgeCollectionTimelineEntry> TimelineEntries { get; }

    /// <summary>
    /// Keyed by server call id; the result may be null.
    /// </summary>
    CallDetailsDM? GetDetailsForCall(string serverCallId);

    IRelayCommand<KnowledgeCollectionTimelineFilters> SetTimelineFilterCommand { get; }
}
