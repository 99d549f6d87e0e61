/*
 * Exposes two PowerBIEmbeddableList sets, each loaded by an awaitable method or by a void method
 * the caller cannot await.
 */
using Selrodex.UnifiedClient.Services.Models.Analytics;

namespace Selrodex.UnifiedClient.Services;

public interface IAnalyticsService
{
    bool IsWorking { get; }

    PowerBIEmbeddableList Embeddables { get; }

    PowerBIEmbeddableList IdaEmbeddables { get; }

    void GetEmbeddablesInBackground();

    Task GetEmbeddablesAsync();

    void GetIdaEmbeddablesInBackground();

    Task GetIdaEmbeddablesAsync();
}
