namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Whether the contacts and chat services are both ready for the contacts view.</summary>
public enum ContactsState
{
    Offline,
    Active
}
