namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

/// <summary>
/// The <see cref="MediaStreamType"/> enum provides values that can be used to identify the types of media streams supported and used in an ACS call.
/// </summary>
public enum MediaStreamType
{
    None,
    Video,
    ScreenSharing,
    LiveStream,
    RawMedia,
    Audio
}
