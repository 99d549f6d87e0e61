namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// The server time service: the client and the request path that returns the current UTC time.
/// </summary>
public readonly record struct ServerTimestampClient(HttpClient HttpClient, string RequestUri);
