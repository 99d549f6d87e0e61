namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;

/*Synchronization with C# Data Models:
    * current
        {"kind": "recordingStateChanged","recordingState": {"databaseNameIndex": 1,"id": 9, "isRecordingActive": true}}
    * ACS
        enum CallRecordingState "unknown" | "started" | "paused" | "ended"
*/

public enum CallRecordingState
{
    Unknown,
    Started,
    Paused,
    Ended
}
