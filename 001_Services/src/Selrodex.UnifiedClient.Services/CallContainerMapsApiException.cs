/*
 * CallContainerMapsClient throws this on an error status or an empty body, keeping the status
 * code.
 */
namespace Selrodex.UnifiedClient.Services;

public class CallContainerMapsApiException : Exception
{
    public CallContainerMapsApiException(string message, int statusCode) : base(message)
    {
        StatusCode = statusCode;
    }

    public int StatusCode { get; }
}
