namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// The <see cref="CallRecordingStatus"/> enum provides values that can be used to represent the status of call recording.
/// </summary>
public enum CallRecordingStatus
{
    Unknown,
    Available,
    NotAvailable,
    InProgress
}
