/*
 * Contract for one rendered video stream: its MediaStreamType and ScalingMode, and async methods
 * that attach to or clear a Blazor ElementReference container or change scaling. HasSameStream
 * overloads compare against another stream view model or an IVideoStream.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IVideoStreamViewModel : IViewModelBase, INotifyPropertyChanged
    {
        MediaStreamType MediaStreamType { get; }
        ScalingMode ScalingMode { get; }

        Task SetContainerAsync(ElementReference elementReference);

        Task ClearContainerAsync(ElementReference elementReference);

        Task SetScalingModeAsync(ScalingMode scalingMode);

        bool HasSameStream(IVideoStreamViewModel videoStreamViewModel);

        bool HasSameStream(IVideoStream videoStream);
    }
}
