using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for a change of the selected video source.
    /// </summary>
    public class VideoSourceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The newly selected video source.
        /// </summary>
        public VideoDeviceInfo VideoSource { get; }

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public VideoSourceChangedEventArgs(VideoDeviceInfo videoDeviceInfo)
        {
            VideoSource = videoDeviceInfo;
        }
    }
}
