/*
 * Posts call events as JSON to a REST endpoint through a named HttpClient and wraps the reply in
 * CallingEventApiResult. Failures do not propagate as exceptions: they are turned into status
 * codes on the result, which callers check instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public class CallingEventWebProvider : ICallingEventWebProvider
{
    private readonly IHttpClientFactory httpClientFactory;

    public CallingEventWebProvider(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<CallingEventApiResult<string>> CreateCallEventsAsync(List<Models.CallEvents.CallEvent> callEvents)
    {
        // The whole list goes in one request body, so one call can carry a batch of events.
        var payload = new StringContent(JsonConvert.SerializeObject(callEvents), Encoding.UTF8, "application/json");
        return await SendRequestAsync<string>(HttpMethod.Post, payload, "callevents");
    }

    /// <summary>
    /// Sends one request and returns a result. On success its ResultObj holds the reply and its
    /// StatusCode stays OK; on failure ResultObj is null and the status describes the failure.
    /// </summary>
    private async Task<CallingEventApiResult<T>> SendRequestAsync<T>(HttpMethod method, HttpContent content, string action) where T : class
    {
        var result = new CallingEventApiResult<T>();
        try
        {
            // The relative action URI is resolved against the base address configured for this
            // named client.
            HttpClient client = httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API");
            var request = new HttpRequestMessage
            {
                Method = method,
                RequestUri = new Uri((action ?? ""), UriKind.Relative),
                Content = content
            };
            var response = await client.SendAsync(request);
            // A non-success status throws HttpRequestException here, which the first catch turns
            // into that status on the result.
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync();
            // For string the raw body is returned without JSON parsing; any other T is
            // deserialized.
            if (typeof(T) == typeof(string))
                result.ResultObj = json as T;
            else
                result.ResultObj = JsonConvert.DeserializeObject<T>(json);
        }
        catch (HttpRequestException ex)
        {
           Console.WriteLine("CallingEventWebProvider::SendRequestAsync: " + ex.Message);
            // This status is null when the request failed before any response arrived.
            result.StatusCode = ex.StatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine("CallingEventWebProvider::SendRequestAsync: " + ex.Message);
            // Any other failure is reported as InternalServerError so callers see a non-success
            // status.
            result.StatusCode = System.Net.HttpStatusCode.InternalServerError;
        }
        return result;
    }
}
