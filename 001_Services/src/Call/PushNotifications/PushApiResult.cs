using System.Net;

namespace Selrodex.UnifiedClient.Services.Services.PushNotifications;

/// <summary>
/// Represents the result of a push API call.
/// </summary>
/// <typeparam name="T">The type of the result object on success.</typeparam>
public class PushApiResult<T>
{
    /// <summary>
    /// Gets or sets the result object.
    /// </summary>
    public T? ResultObj { get; set; }

    /// <summary>
    /// Gets or sets the HTTP status code.
    /// </summary>
    public HttpStatusCode? StatusCode { get; set; } = HttpStatusCode.OK;

    /// <summary>
    /// Initializes a new instance of the <see cref="PushApiResult{T}"/> class.
    /// </summary>
    /// <param name="resultObj">The result object.</param>
    /// <param name="statusCode">The HTTP status code.</param>
    public PushApiResult(T? resultObj, HttpStatusCode? statusCode) : this()
    {
        ResultObj = resultObj;
        StatusCode = statusCode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PushApiResult{T}"/> class.
    /// </summary>
    public PushApiResult()
    {
    }
}
