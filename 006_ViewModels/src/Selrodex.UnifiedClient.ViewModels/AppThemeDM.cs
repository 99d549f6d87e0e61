namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of AppTheme; UseSystemSettings names System as the service does.</summary>
public enum AppThemeDM
{
    Light,
    Dark,
    System,
    UseSystemSettings = System
}
