namespace Selrodex.UnifiedClient.ViewModels.Models.ToolBar;

/// <summary>
/// An enum indicating the mode of operation, and provisioned menu items, for the toolbar
/// </summary>
public enum ToolBarMode
{
    Hidden,
    Analytics,
    Camera,
    Call,
    Chat,
    Contacts,
    Home,
    Job,
    Login,
    Schedule,
    Search
}
