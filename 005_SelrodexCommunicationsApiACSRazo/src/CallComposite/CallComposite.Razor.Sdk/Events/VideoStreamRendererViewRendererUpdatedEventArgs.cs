using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="VideoStreamRenderer.RendererUpdated"/>.
    /// </summary>
    public class VideoStreamRendererViewRendererUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether renderer has initialized video or not.
        /// </summary>
        public readonly bool IsRendering;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public VideoStreamRendererViewRendererUpdatedEventArgs(bool isRendering)
        {
            IsRendering = isRendering;
        }
    }
}
