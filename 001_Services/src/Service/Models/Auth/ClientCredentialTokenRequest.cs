/*
 * Carries the scopes for a client-credential token request, which default to none.
 */
using System;

namespace Selrodex.UnifiedClient.Services.Models.Auth
{
	public class ClientCredentialTokenRequest
	{
		public string[] Scopes { get; set; } = Array.Empty<string>();
	}
}
