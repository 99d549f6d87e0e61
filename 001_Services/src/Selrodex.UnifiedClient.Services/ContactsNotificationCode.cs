/*
 * Contacts notification codes: InitializationError is 0 and ErrorGettingContacts is 1.
 */
namespace Selrodex.UnifiedClient.Services;

public enum ContactsNotificationCode
{
    InitializationError,
    ErrorGettingContacts,
}
