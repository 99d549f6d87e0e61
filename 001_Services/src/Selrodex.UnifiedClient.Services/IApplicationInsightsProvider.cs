/*
 * ValueTask calls that start Application Insights from a connection string, set the authenticated
 * user context, and send traces with a severity.
 */
using Selrodex.UnifiedClient.Services.Models.Logging;

namespace Selrodex.UnifiedClient.Services;

public interface IApplicationInsightsProvider
{
    ValueTask StartApplicationInsights(string connectionString);

    ValueTask SetAuthenticatedUserContext(string authId, string accountId);

    ValueTask Trace(string message, ApplicationInsightsSeverityLevel severityLevel);
}
