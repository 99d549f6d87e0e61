/*
 * Holds an optional HTTP status code and response text, both settable only when the object is
 * initialized.
 */
using System.Net;

namespace Selrodex.UnifiedClient.Services;

public class ContentWebServiceErrorDetails
{
    public HttpStatusCode? StatusCode { get; init; }
    public string? Response { get; init; }
}
