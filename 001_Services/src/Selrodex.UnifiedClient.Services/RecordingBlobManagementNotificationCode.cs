/*
 * Enum with no members, so it defines no notification codes.
 */
namespace Selrodex.UnifiedClient.Services;

public enum RecordingBlobManagementNotificationCode
{
}
