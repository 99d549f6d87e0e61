using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Environment Information
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// The browser name of the user's device, as self-reported by the browser.
        /// </summary>
        public string Browser { get; set; }

        /// <summary>
        /// The browser version of the user's device, as self-reported by the browser.
        /// </summary>
        public string BrowserVersion { get; set; }

        /// <summary>
        /// The platform OS of the user's device, as self-reported by the browser.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// A simplified version of <see cref="Platform"/> that maps the user's platform to the enum <see cref="PlatformType"/>.
        /// </summary>
        public PlatformType PlatformType { get; set; } = PlatformType.Unknown;
    }
}
