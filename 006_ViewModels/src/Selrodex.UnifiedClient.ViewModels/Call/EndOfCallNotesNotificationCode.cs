/*
 * Single notification code for end-of-call notes, LockRetrieved, with value zero.
 */
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public enum EndOfCallNotesNotificationCode
{
    LockRetrieved,
}
