/*
 * Thin wrapper around the ACS transcription object. EnableAsync and DisableAsync forward directly,
 * and Info builds a new CallTranscriptionInfo from the server call id and tenant id on every read.
 */
using System.Net.Http;
using ACS = Selrodex.CommunicationsApi.ACS.RazorLib;
using PiModels = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

internal class CallTranscription
{
    private readonly ACS.ICallTranscription _acsCallTranscription;

    public PiModels.CallTranscriptionInfo Info { get => CreateCallTranscriptionInfo(); }

    public CallTranscription(ACS.ICallTranscription acsCallTranscription)
    {
        _acsCallTranscription = acsCallTranscription;
    }

    /// <summary>
    /// Returns the ACS result unchanged; the HttpClient comes from the caller and is passed
    /// through.
    /// </summary>
    public async Task<bool> EnableAsync(HttpClient httpClient, string spokenLanguage)
    {
        return await _acsCallTranscription.EnableAsync(httpClient, spokenLanguage);
    }

    public async Task DisableAsync()
    {
        await _acsCallTranscription.DisableAsync();
    }

    private PiModels.CallTranscriptionInfo CreateCallTranscriptionInfo()
    {
        return new PiModels.CallTranscriptionInfo(
            _acsCallTranscription.ServerCallId,
            _acsCallTranscription.TenantId
        );
    }
}
