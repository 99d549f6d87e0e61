/*
 * Call event kinds with explicit numbers; Unknown is -1, so a zero default reads as KeepAlive.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.CallEvents
{
    public enum CallEventType
    {
        Unknown = -1,
        KeepAlive = 0,
        CallStarted = 1,
        CallEnded = 2,
        ParticipantStateChanged = 3
    }
}
