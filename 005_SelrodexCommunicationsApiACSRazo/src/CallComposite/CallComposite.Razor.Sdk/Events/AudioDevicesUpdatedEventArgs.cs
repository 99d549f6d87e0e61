using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="DeviceManagerState.AudioDevicesUpdated"/>.
    /// </summary>
    public class AudioDevicesUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// An enumerable of the added audio device information.
        /// </summary>
        public readonly IEnumerable<AudioDeviceInfo> Added;

        /// <summary>
        /// An enumerable of the removed audio device information.
        /// </summary>
        public readonly IEnumerable<AudioDeviceInfo> Removed;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public AudioDevicesUpdatedEventArgs(IEnumerable<AudioDeviceInfo> added, IEnumerable<AudioDeviceInfo> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
