namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// The recording service: the client and the request path of its endpoints.
/// </summary>
public readonly record struct CallRecordingClient(HttpClient HttpClient, string RequestUri);
