namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// The notification code indicating the result of the request.
/// </summary>
public enum MeetingNotificationCodeDM
{
    /// Meeting created successfully.
    CreatedSuccessfully,
    
    /// Meeting updated successfully.
    UpdatedSuccessfully,

    /// Meeting shared successfully.
    SharedSuccessfully,

    /// Meeting cancelled successfully.
    CancelledSuccessfully,

    /// An error occurred when trying to create a meeting.
    CreateFailed,

    /// An error occurred when trying to update a meeting.
    UpdateFailed,

    /// An error occurred when trying to share a meeting.
    ShareFailed,

    /// An error occurred when trying to cancel a meeting.
    CancelFailed
}
