/*
 * Relays Application Insights calls from .NET to a JavaScript module through IJSModuleHelper. The
 * constructor initializes the helper with the class name and the module's static content folder,
 * and each method then invokes one JS function by name, passing its arguments through and awaiting
 * completion without reading a result.
 */
using Selrodex.UnifiedClient.Services.Models.JS;
using Selrodex.UnifiedClient.Services.Models.Logging;

namespace Selrodex.UnifiedClient.Services;

public class ApplicationInsightsProvider : IApplicationInsightsProvider
{
    // JavaScript function names
    private const string JSStartApplicationInsightsFunction = "startApplicationInsights";
    private const string JSSetAuthenticatedUserContextFunction = "setAuthenticatedUserContext";
    private const string JSClearAuthenticatedUserContextFunction = "clearAuthenticatedUserContext";
    private const string JSTrackTraceFunction = "trackTrace";

    private readonly IJSModuleHelper jsLogService;

    public ApplicationInsightsProvider(IJSModuleHelper jsLogService)
    {
        this.jsLogService = jsLogService;
        // Runs at construction so the helper is set up before any method below invokes JS;
        // GetType().Name is the runtime type's name, so a subclass would pass its own name.
        this.jsLogService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/");
    }

    public async ValueTask Trace(string message, ApplicationInsightsSeverityLevel severityLevel)
    {
        await this.jsLogService.InvokeVoidAsync(JSTrackTraceFunction, message, severityLevel);
    }

    public async ValueTask StartApplicationInsights(string connectionString)
    {
        await jsLogService.InvokeVoidAsync(JSStartApplicationInsightsFunction, connectionString);
    }

    public async ValueTask SetAuthenticatedUserContext(string authId, string accountId)
    {
        await jsLogService.InvokeVoidAsync(JSSetAuthenticatedUserContextFunction, authId, accountId);
    }

    public async ValueTask ClearAuthenticatedUserContext()
    {
        await jsLogService.InvokeVoidAsync(JSClearAuthenticatedUserContextFunction);
    }
}
