namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// The <see cref="LocalRecordingRequestType"/> enum provides values that represent the type of local recording request.
/// </summary>
public enum LocalRecordingRequestType
{
    Start,
    Stop
}
