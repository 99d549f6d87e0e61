namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;

/// <summary>The levels of the settings pages, named as their tracking id roots.</summary>
public enum SettingsLevels
{
    forms
}
