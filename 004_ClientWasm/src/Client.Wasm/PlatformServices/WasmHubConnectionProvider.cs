/*
 * Builds SignalR hub connections with automatic reconnect. Each connection's URL joins a named
 * HttpClient's base address with a hub path, and each connection is wrapped in a
 * HubConnectionProxy.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class WasmHubConnectionProvider : IHubConnectionProvider
    {
        private readonly IHttpClientFactory _clientFactory;

        public WasmHubConnectionProvider(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public HubConnectionProxy BuildHubProxy(string apiKey, string path)
        {
            var client = _clientFactory.CreateClient(apiKey);
            // Example: a base address ending in 'api/' and the path '/chat' join as
            // '.../api/chat'; trimming both sides leaves exactly one slash between them.
            string baseUrl = (client.BaseAddress?.ToString()
                           ?? string.Empty).TrimEnd('/');

            return new HubConnectionProxy(BuildHubConnection($"{baseUrl}/{path.TrimStart('/')}"));
        }

        private static HubConnection BuildHubConnection(string url)
        {
            return new HubConnectionBuilder()
                .WithUrl(new Uri(url), options =>
                {
                    // Adds an X-CSRF header with value 1 to the connection's header options.
                    options.Headers.Add("X-CSRF", "1");
                })
                .WithAutomaticReconnect()
                .Build();
        }
    }
}
