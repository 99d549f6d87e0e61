/*
 * Wraps one video stream for the UI. It exposes the stream's mapped type and scaling mode and
 * forwards container attach, container detach and scaling changes to the stream's default view.
 * Identity checks compare the wrapped stream by reference.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call;

internal partial class VideoStreamViewModel : ViewModelBase, IVideoStreamViewModel
{
    private readonly IMapper _mapper;
    private readonly IVideoStream _videoStream;

    [ObservableProperty]
    private MediaStreamType mediaStreamType;

    [ObservableProperty]
    private ScalingMode scalingMode;

    public VideoStreamViewModel(IMapper mapper, IVideoStream videoStream)
    {
        _mapper = mapper;
        _videoStream = videoStream;

        // Screen sharing always starts in Fit; other streams take the default view's own scaling
        // mode.
        MediaStreamType = mapper.Map<MediaStreamType>(videoStream.MediaStreamType);
        // set a default, in case no videos render.
        ScalingMode = MediaStreamType == MediaStreamType.ScreenSharing ? ScalingMode.Fit : mapper.Map<ScalingMode>(videoStream.DefaultView.ScalingMode);
    }

    public async Task SetContainerAsync(ElementReference elementReference)
    {
        await _videoStream.DefaultView.SetContainerAsync(elementReference);
    }

    public async Task ClearContainerAsync(ElementReference elementReference)
    {
        await _videoStream.DefaultView.ClearContainerAsync(elementReference);
    }

    public async Task SetScalingModeAsync(ScalingMode scalingMode)
    {
        await _videoStream.DefaultView.SetScalingModeAsync(_mapper.Map<Services.Models.Call.ScalingMode>(scalingMode));

        // The property is set only after the view call finishes, so a failing call leaves the
        // previous mode shown.
        ScalingMode = scalingMode;
    }

    public bool HasSameStream(IVideoStreamViewModel videoStreamViewModel)
    {
        // This compares the wrapped stream by reference, and returns false for any other
        // IVideoStreamViewModel implementation.
        return videoStreamViewModel is VideoStreamViewModel stream && stream._videoStream == _videoStream;
    }

    public bool HasSameStream(IVideoStream videoStream)
    {
        return videoStream == _videoStream;
    }
}
