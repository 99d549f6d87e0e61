namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of AppTheme; the values line up with the service's Light, Dark and UseSystemSettings.</summary>
public enum AppThemeDM
{
    Light,
    Dark,
    System
}
