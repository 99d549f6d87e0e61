/*
 * Holds a list of Power BI embeddables, loaded either awaited or in the background.
 */
using Selrodex.UnifiedClient.ViewModels.Models.Analytics;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAnalyticsViewModel : IViewModelBase
{
    PowerBIEmbeddableDMList Embeddables { get; }
    void GetEmbeddablesInBackground();
    Task GetEmbeddablesAsync();
}
