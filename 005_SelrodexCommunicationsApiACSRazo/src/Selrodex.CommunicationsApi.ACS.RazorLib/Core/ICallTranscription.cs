/*
 * Contract to switch call transcription on through a caller-supplied HttpClient, with an optional
 * spoken language, and to switch it off again.
 */
using System.Net.Http;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ICallTranscription
{
    bool IsEnabled { get; }
    string? ServerCallId { get; }
    string? TenantId { get; }

    Task<bool> EnableAsync(HttpClient httpClient, string? spokenLanguage = null);
    Task DisableAsync();
}
