/*
 * Attaches a delegated bearer token for the Microsoft identity type to requests passing through
 * the HTTP pipeline. Requests aimed at a graph.microsoft host are first rewritten by the base
 * class's GetDynamicRequestUri. The token is requested by identity type alone, without any scope.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Services.Graph
{
    public class GraphUserCredentialHttpMessageHandler : DynamicDelegatingHandler
    {
        private readonly IAccessTokenProvider accessTokenProvider;

        public GraphUserCredentialHttpMessageHandler(string settingKey, IConfiguration configuration, IAccessTokenProvider accessTokenProvider, ILoggerFactory loggerFactory) : base(settingKey, configuration, loggerFactory)
        {
            this.accessTokenProvider = accessTokenProvider;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A null RequestUri counts as false, so such requests keep their URI.
            if (request.RequestUri?.Host.StartsWith("graph.microsoft") ?? false)
            {
                request.RequestUri = GetDynamicRequestUri(request);
            }

            // The token is fetched on every send, even when the request already carries an
            // Authorization header.
            String authToken = await accessTokenProvider.GetAccessTokenAsync(IdentityType.Microsoft);
            if (!string.IsNullOrEmpty(authToken))
            {
                // An existing header is not replaced, and a null or empty token sends the request
                // unauthenticated.
                request.Headers.Authorization ??= new AuthenticationHeaderValue("Bearer", authToken);
            }


            return await base.SendAsync(request, cancellationToken);
        }

    }
}
