/*
 * Holds an optional HTTP status code, supplied through the constructor or an object initializer.
 */
using System.Net;

namespace Selrodex.UnifiedClient.Services;
public class FlowNetworkErrorDetails
{
    public HttpStatusCode? StatusCode { get; init; }

    public FlowNetworkErrorDetails(HttpStatusCode? statusCode)
    {
        StatusCode = statusCode;
    }
}
