namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// The Speech token service: the client and the request path that returns a token.
/// </summary>
public readonly record struct AuthTokenClient(HttpClient HttpClient, string RequestUri);
