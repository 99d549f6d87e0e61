namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Notifications raised by the video tile view model.</summary>
public enum VideoTileNotificationCodeDM
{
    GenericError
}
