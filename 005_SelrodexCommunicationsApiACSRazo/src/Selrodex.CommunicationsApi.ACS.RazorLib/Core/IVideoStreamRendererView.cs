using Microsoft.AspNetCore.Components;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IVideoStreamRendererView
{
    /// <summary>
    /// Gets a value indicating whether the view is horizontally mirrored or not.
    /// </summary>
    bool IsMirrored { get; }

    /// <summary>
    /// Gets a value indicating whether video is rendering within the view.
    /// </summary>
    bool IsRendering { get; }

    /// <summary>
    /// Gets the scaling mode of the view.
    /// </summary>
    ScalingMode ScalingMode { get; }

    event EventHandler<VideoStreamRendererViewRendererUpdatedEventArgs> RendererUpdated;

    Task AddToVideoContainerAsync(ElementReference videoContainer, bool removeSubElements = true);

    Task RemoveFromVideoContainerAsync(ElementReference videoContainer);

    /// <summary>
    /// Updates the scaling mode of the view.
    /// </summary>
    Task UpdateScalingModeAsync(ScalingMode scalingMode);
}
