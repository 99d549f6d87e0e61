/*
 * Pairs a call's result object with an HTTP status code; the status starts as OK until a caller or
 * the constructor replaces it.
 */
namespace Selrodex.UnifiedClient.Services;
public class CallingEventApiResult<T>
{
    public T? ResultObj { get; set; }
    public System.Net.HttpStatusCode? StatusCode { get; set; } = System.Net.HttpStatusCode.OK;

    public CallingEventApiResult()
    {
    }

    public CallingEventApiResult(T resultObj, System.Net.HttpStatusCode? statusCode)
        : this()
    {
        ResultObj = resultObj;
        StatusCode = statusCode;
    }
}
