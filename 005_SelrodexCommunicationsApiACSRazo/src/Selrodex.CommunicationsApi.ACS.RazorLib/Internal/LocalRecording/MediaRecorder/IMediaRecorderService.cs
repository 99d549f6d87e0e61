/*
 * Wraps a JavaScript media stream reference in a media recorder.
 */
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

internal interface IMediaRecorderService
{
    Task<IMediaRecorder> CreateMediaRecorderAsync(IJSObjectReference jsMediaStream);
}
