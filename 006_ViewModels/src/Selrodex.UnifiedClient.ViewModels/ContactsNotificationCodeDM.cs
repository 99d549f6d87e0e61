namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Notifications raised by the contacts view model.</summary>
public enum ContactsNotificationCodeDM
{
    InitializationError,
    ErrorGettingContacts
}
