/*
 * Declares read-only custom settings: whether loaded, their name, and service settings as string
 * pairs.
 */
namespace Selrodex.UnifiedClient.ViewModels.Settings;

public interface ICustomAppSettingsViewModel
{
    bool CustomSettingsLoaded { get; }
    string CustomSettingsName { get; }
    List<Tuple<string, string>> ServiceSettings { get; }
}
