using System.Net;

namespace Selrodex.UnifiedClient.Utility.Extensions;

public static class HttpStatusCodeExtensions
{
    /// <summary>Whether the status code is in the 2xx range.</summary>
    public static bool IsSuccessStatusCode(this HttpStatusCode statusCode) => (int)statusCode is >= 200 and <= 299;

    /// <summary>Whether there is a status code and it is in the 2xx range.</summary>
    public static bool IsSuccessStatusCode(this HttpStatusCode? statusCode) => statusCode?.IsSuccessStatusCode() == true;
}
