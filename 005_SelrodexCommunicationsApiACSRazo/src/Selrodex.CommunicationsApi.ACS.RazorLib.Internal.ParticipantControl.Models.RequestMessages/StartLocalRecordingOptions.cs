namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal record struct StartLocalRecordingOptions(bool LocalAudio = true, bool RemoteAudio = true, bool ScreenShare = false);
