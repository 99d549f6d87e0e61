/*
 * Holds one remote setting's effective value with its category, group-configurable flag and
 * feature flag, which are filled in from RemoteAppSettings when a key is assigned. SettingChange
 * pairs a label with display text for a change list.
 */
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.ViewModels;

public class EffectiveAppSettingDM<T>
{
    public string Key
    {
        get => key;
        set
        {
            key = value;
            // The lookup runs only while Category is still GroupSettings. Once Category moves
            // elsewhere, later keys leave the metadata alone. Enum.Parse throws on an unknown
            // category name.
            if (Category == SettingsCategoriesDM.GroupSettings && !string.IsNullOrEmpty(key))
            {
                var (category, featureFlag, isGroupConfigurable) = RemoteAppSettings.GetCustomSettingAttributes(key);
                SettingsCategoriesDM settingsCategory = Enum.Parse<SettingsCategoriesDM>(category.ToString());
                Category = settingsCategory;
                IsGroupConfigurable = isGroupConfigurable;
                FeatureFlag = Convert.ToString(featureFlag) ?? string.Empty;
            }
        }
    }

    public T EffectiveValue { get; set; }
    public SettingsCategoriesDM Category { get; private set; }
    public bool IsGroupConfigurable { get; private set; }
    public string GroupId { get; set; } = string.Empty;
    public string FeatureFlag { get; private set; } = string.Empty;

    private string key = string.Empty;
}

public class SettingChange
{
    public string Descriptor { get; set; } = string.Empty;
    public string DisplayValue { get; set; } = string.Empty;
}
