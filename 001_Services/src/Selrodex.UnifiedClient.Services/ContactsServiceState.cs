/*
 * Contacts service states, from Idle at 0 through Active at 4.
 */
namespace Selrodex.UnifiedClient.Services;

public enum ContactsServiceState
{
    Idle,
    Initializing,
    Loading,
    GettingContacts,
    Active,
}
