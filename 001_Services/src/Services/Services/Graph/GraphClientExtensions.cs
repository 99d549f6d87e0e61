/*
 * Sets up the dependency-injection services for calling Microsoft Graph in two ways: on behalf of
 * the signed-in user and as the application itself. Each way gets a named HttpClient whose message
 * handler is built from its own setting key, the configuration, a token provider and a logger
 * factory. The authentication provider, both HTTP providers and the client factory are singletons.
 * The factory later reads the named clients' base addresses to build its two GraphServiceClient
 * instances.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

internal static class GraphClientExtensions
{
	public static IServiceCollection AddMicrosoftGraphClient(this IServiceCollection services)
	{
		services.AddTransient<GraphUserCredentialHttpMessageHandler>();
		services.AddTransient<GraphClientCredentialHttpMessageHandler>();
		// Both handlers are created with new in these lambdas rather than resolved from the
		// container, so the transient registrations above are not what these pipelines use.
		services.AddHttpClient("GRAPH_USER_API")
				.AddHttpMessageHandler(s => new GraphUserCredentialHttpMessageHandler(ApiDictionary.GetSettingKey("GRAPH_USER_API"),
																					  s.GetRequiredService<IConfiguration>(),
																					  s.GetRequiredService<IAccessTokenProvider>(),
																					  s.GetRequiredService<ILoggerFactory>()));
		services.AddHttpClient("GRAPH_APP_API")
				.AddHttpMessageHandler(s => new GraphClientCredentialHttpMessageHandler(ApiDictionary.GetSettingKey("GRAPH_APP_API"),
																						s.GetRequiredService<IConfiguration>(),
																						s.GetRequiredService<ISettingsProvider>(),
																						s.GetRequiredService<IClientCredentialTokenProvider>(),
																						s.GetRequiredService<ILoggerFactory>()));
		services.AddSingleton<IAuthenticationProvider, GraphAuthenticationProvider>();
		services.AddSingleton<IHttpProvider, GraphUserCredentialHttpProvider>();
		services.AddSingleton<GraphClientCredentialHttpProvider>();
		services.AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>();

		return services;
	}

}
