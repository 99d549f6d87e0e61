/*
 * Rebuilds an outgoing request URI so that its scheme, host and port come from a configuration
 * value read at call time, while its path and query are kept from the request.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services
{
    public class DynamicDelegatingHandler : DelegatingHandler
    {
        private readonly IConfiguration _configuration;
        private readonly string _settingKey;
        private readonly ILogger _logger;

        public DynamicDelegatingHandler(string settingKey, IConfiguration configuration, ILoggerFactory loggerFactory)
        {
            this._settingKey = settingKey;
            this._configuration = configuration;
            this._logger = loggerFactory.CreateLogger<DynamicDelegatingHandler>();
        }

        protected Uri GetDynamicRequestUri(HttpRequestMessage request)
        {
            var pathAndQuery = request.RequestUri?.PathAndQuery ?? string.Empty;
            string configuredBaseUri = string.Empty;
            try
            {

                var configuredUri = new Uri(_configuration.GetValue<string>(_settingKey) ?? string.Empty);
                // Only scheme, host and port survive, so a path or query in the configured value
                // is dropped. For example, a request for api/x?y=1 goes to the configured host as
                // /api/x?y=1.
                configuredBaseUri = configuredUri.GetLeftPart(UriPartial.Authority);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception getting Uri for settingKey={SettingKey}", _settingKey);
            }

            // Trimming the slash on both sides of the join leaves exactly one separator between
            // base and path.
            return new Uri($"{configuredBaseUri.TrimEnd('/')}/{pathAndQuery.TrimStart('/')}");
        }
    }
}
