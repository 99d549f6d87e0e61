/*
 * Builds two Graph clients once, at construction: one for user-credential calls and one for
 * client-credential calls. Each takes the base address of its named HttpClient with "v1.0/"
 * appended and shares the one authentication provider. GetClient hands out the matching instance.
 */
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

public class GraphServiceClientFactory : IGraphServiceClientFactory
{
	private readonly GraphServiceClient _userGraphServiceClient;
	private readonly GraphServiceClient _clientGraphServiceClient;
	public GraphServiceClientFactory(IHttpClientFactory httpClientFactory, IAuthenticationProvider authProvider, IHttpProvider userHttpProvider, GraphClientCredentialHttpProvider clientHttpProvider)
	{
		// If the named client has no BaseAddress, the address becomes just "v1.0/".
		var clientAddress = httpClientFactory.CreateClient("GRAPH_USER_API").BaseAddress?.ToString() + "v1.0/";
		_userGraphServiceClient = new(clientAddress, authProvider, userHttpProvider);
		clientAddress = httpClientFactory.CreateClient("GRAPH_APP_API").BaseAddress?.ToString() + "v1.0/";
		_clientGraphServiceClient = new(clientAddress, authProvider, clientHttpProvider);
	}

	public GraphServiceClient GetClient(IGraphServiceClientFactory.ClientType type)
	{
		switch (type)
		{
			case IGraphServiceClientFactory.ClientType.UserCredential:
				return _userGraphServiceClient;
			case IGraphServiceClientFactory.ClientType.ClientCredendial:
				return _clientGraphServiceClient;
			default:
				// Any enum value outside the two handled cases fails here.
				throw new ArgumentException("Invalid client type");
		}
	}
}
