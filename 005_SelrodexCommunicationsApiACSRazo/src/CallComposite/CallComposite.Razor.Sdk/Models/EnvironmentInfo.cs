using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Environment Information
    /// </summary>
    public class EnvironmentInfo
    {
        /// <summary>
        /// The environment information of the user's device.
        /// See <see cref="Environment"/> class for more info.
        /// </summary>
        public Environment Environment { get; set; }

        /// <summary>
        /// Determines whether the user's browser is supported
        /// </summary>
        public bool IsSupportedBrowser { get; set; }

        /// <summary>
        /// Determines whether the user's browser version is supported
        /// </summary>
        public bool IsSupportedBrowserVersion { get; set; }

        /// <summary>
        /// Determines whether the user's browser, browser version and platform type is supported
        /// </summary>
        public bool IsSupportedEnvironment { get; set; }

        /// <summary>
        /// Determines whether the user's platform is supported
        /// </summary>
        public bool IsSupportedPlatform { get; set; }
    }
}
