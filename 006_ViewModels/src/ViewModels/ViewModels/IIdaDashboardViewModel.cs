/*
 * Exposes a PowerBIEmbeddableDMList of Ida embeddables and two ways to load it: a void method the
 * caller cannot await, and an awaitable Task.
 */
using Selrodex.UnifiedClient.ViewModels.Models.Analytics;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IIdaDashboardViewModel : IViewModelBase
{
    #region Properties

    PowerBIEmbeddableDMList IdaEmbeddables { get; }

    #endregion

    void GetIdaEmbeddablesInBackground();

    Task GetIdaEmbeddablesAsync();
}
