/*
 * Immutable holder for the optional HTTP status code of an app-integration network error, set at
 * construction.
 */
using System.Net;

namespace Selrodex.UnifiedClient.Services.Services.Apps
{
    public class AppIntegrationNetworkErrorDetails
    {
        public HttpStatusCode? StatusCode { get; init; }

        public AppIntegrationNetworkErrorDetails(HttpStatusCode? statusCode)
        {
            StatusCode = statusCode;
        }
    }
}
