namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IVideoStream
{
    /// <summary>
    /// Gets the first default view of the <see cref="IVideoStream"/>. The default view will be automatically updated if the <see cref="IVideoStream"/> is a local video stream.
    /// </summary>
    IVideoStreamRendererView DefaultView { get; }

    MediaStreamType MediaStreamType { get; }

    /// <summary>
    /// <para>
    /// Creates a view based on the video stream properties.
    /// </para>
    /// </summary>
    /// <exception cref="InvalidOperationException">The is no video device selected for a local camera video stream.</exception>
    Task<IVideoStreamRendererView> CreateViewAsync(CreateViewOptions? createViewOptions = null);
}
