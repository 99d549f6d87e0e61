/*
 * Creates media recorders for a given JS media stream, supplying the module it was built with and
 * the shared logger factory; the result is null when the recorder could not be initialized.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

internal class MediaRecorderService : IMediaRecorderService
{
    private readonly AcsModule _acsModule;
    private readonly ILoggerFactory _loggerFactory;

    public MediaRecorderService(AcsModule acsModule)
    {
        _acsModule = acsModule;
        _loggerFactory = Logging.LoggerFactory;
    }

    public async Task<IMediaRecorder?> CreateMediaRecorderAsync(
        IJSObjectReference jsMediaStream)
    {
        return await MediaRecorder.CreateMediaRecorderAsync(_acsModule, jsMediaStream, _loggerFactory);
    }
}
