namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;

/*Synchronization with C# Data Models:
    * current
        {"kind": "recordingStateChanged","recordingState": {"databaseNameIndex": 1,"id": 9, "isRecordingActive": true}}
    * ACS
        enum CallRecordingState "started" | "paused" | "ended"
*/

internal enum AcsRecordingState
{
    None,
    Started,
    Paused,
    Ended
}
