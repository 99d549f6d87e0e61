using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="DeviceManagerState.VideoDevicesUpdated"/>.
    /// </summary>
    public class VideoDevicesUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// An enumerable of the added video sources.
        /// </summary>
        public readonly IEnumerable<VideoDeviceInfo> Added;

        /// <summary>
        /// An enumerable of the removed video sources.
        /// </summary>
        public readonly IEnumerable<VideoDeviceInfo> Removed;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public VideoDevicesUpdatedEventArgs(IEnumerable<VideoDeviceInfo> added, IEnumerable<VideoDeviceInfo> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
