namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// The notification code indicating the result of the request to view meeting based on passed meeting id.
/// </summary>
public enum JoinMeetingNotificationCodeDM
{
    /// Meeting properties set successfully.
    MeetingSet,

    /// Meeting cannot be found based on ids passed.
    MeetingNotFound,

    /// User does not have access - either meeting is private or private to organization.
    MeetingInviteOnly,
    ViewerWasDisconnectedWhileAttemptingToJoin,
    JoinAttemptFailedBecauseMeetingIsFull
}
