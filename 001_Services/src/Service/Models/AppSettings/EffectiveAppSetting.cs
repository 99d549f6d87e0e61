/*
 * Holds one app setting as a key and a string value, and setting the key fills in the category,
 * feature flag and group flag from RemoteAppSettings.GetCustomSettingAttributes. The generic
 * subclass keeps a typed value and copies it into the string Value, whose setter it hides.
 */
namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration
{
    public class BaseAppSetting
    {
        public string Key
        {
            get => key;
            set
            {
                key = value;
                // The lookup runs only while Category is still Unknown, so after one lookup
                // returns a real category, later key changes keep the first attributes.
                if (Category == SettingsCategories.Unknown && !string.IsNullOrEmpty(key))
                {
                    (var category, var featureFlag, var isGroupConfigurable) = RemoteAppSettings.GetCustomSettingAttributes(key);
                    Category = category;
                    FeatureFlag = featureFlag;
                    IsGroupConfigurable = isGroupConfigurable;
                }
            }
        }

        public string Value { get; set; }
        public SettingsCategories Category { get; private set; }
        public string GroupId { get; set; } = string.Empty;
        public string FeatureFlag { get; private set; } = string.Empty;
        public bool IsGroupConfigurable { get; private set; } = false;

        private string key = string.Empty;
    }

    public class EffectiveAppSetting<T> : BaseAppSetting
    {
        private T effectiveValue;

        public T EffectiveValue
        {
            get => effectiveValue;
            set
            {
                effectiveValue = value;
                // A null value is stored as an empty string.
                base.Value = effectiveValue?.ToString() ?? string.Empty;
            }
        }

        public new string Value
        {
            get => base.Value;
        }
    }
}
