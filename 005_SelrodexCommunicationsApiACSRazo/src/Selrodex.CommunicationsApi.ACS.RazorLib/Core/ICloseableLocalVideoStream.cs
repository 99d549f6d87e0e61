namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ICloseableLocalVideoStream : ILocalVideoStream
{
    /// <summary>
    /// Close <see cref="ILocalVideoStream"/> object associated with the <see cref="ICloseableLocalVideoStream"/> object.
    /// Also, closes the default <see cref="IVideoStreamRendererView"/> object.
    /// </summary>
    Task CloseAsync();
}
