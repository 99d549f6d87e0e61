using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for UserFacingDiagnostics exists for Media - microphoneMuteUnexpectedly, microphoneNotFunctioning, microphoneNoValidInput, cameraStartFailed
    /// </summary>
    public class UserFacingDiagnosticsForMediaEventArgs : EventArgs
    {
        /// <summary>
        /// Value of the diagnostic
        /// </summary>
        public readonly string Diagnostic;

        /// <summary>
        /// Whether it has Value or not
        /// </summary>
        public readonly bool Value;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public UserFacingDiagnosticsForMediaEventArgs(string diagnostic, bool value)
        {
            Diagnostic = diagnostic;
            Value = value;
        }
    }
}
