namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Options for log collection levels.
/// </summary>
public enum AcsSdkLogLevel
{
    /// <summary>
    /// Detailed feedback for debugging.
    /// </summary>
    Verbose = 0,

    /// <summary>
    /// General informational, main events, operations and messages.
    /// </summary>
    Info = 1,

    /// <summary>
    /// Indication of a possible problem without causing application failure.
    /// </summary>
    Warning = 2,

    /// <summary>
    /// Only severe errors that need immediate attention.
    /// </summary>
    Error = 3
}
