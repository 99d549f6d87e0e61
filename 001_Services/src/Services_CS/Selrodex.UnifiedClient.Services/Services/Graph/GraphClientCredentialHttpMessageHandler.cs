/*
 * Attaches an app-only bearer token to requests passing through the HTTP pipeline. Requests whose
 * host begins with graph.microsoft are first rewritten by the base class's GetDynamicRequestUri.
 * The token scope comes from the configured GraphUrl, which is read on every send, not from the
 * request's own URI. The request then continues to the inner handler.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services.Services.Graph
{
    public class GraphClientCredentialHttpMessageHandler : DynamicDelegatingHandler
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly IClientCredentialTokenProvider accessTokenProvider;


        public GraphClientCredentialHttpMessageHandler(String settingKey, IConfiguration configuration, ISettingsProvider settingsProvider, IClientCredentialTokenProvider accessTokenProvider, ILoggerFactory loggerFactory) : base(settingKey, configuration, loggerFactory)
        {
            this.settingsProvider = settingsProvider;
            this.accessTokenProvider = accessTokenProvider;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A null RequestUri makes the condition false, so the rewrite is skipped rather than
            // throwing.
            if (request.RequestUri?.Host.StartsWith("graph.microsoft") ?? false)
            {
                request.RequestUri = GetDynamicRequestUri(request);
            }


            // A missing or relative GraphUrl makes the Uri constructor throw before any token is
            // requested.
            var handlerUri = new Uri(settingsProvider.SearchServiceSettings.GraphUrl);

            var scope = handlerUri.Scheme + "://" + handlerUri.Host + "/.default";

            String authToken = await accessTokenProvider.GetAccessTokenAsync(new[] { scope });
            if (!string.IsNullOrEmpty(authToken))
            {
                // An Authorization header set earlier is kept, and an empty token leaves the
                // request without one.
                request.Headers.Authorization ??= new AuthenticationHeaderValue("Bearer", authToken);
            }


            return await base.SendAsync(request, cancellationToken);
        }

    }
}
