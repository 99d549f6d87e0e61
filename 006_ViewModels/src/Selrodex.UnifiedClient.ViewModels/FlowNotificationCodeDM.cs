namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Notifications raised by the workflow view model.</summary>
public enum FlowNotificationCodeDM
{
    GenericError,
    AuthorizationError,
    NetworkError
}
