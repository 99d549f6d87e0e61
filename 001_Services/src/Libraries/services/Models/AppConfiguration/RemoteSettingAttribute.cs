/*
 * Marks a settings property with its storage key, category, default text and optional group,
 * feature-flag and cache flags, which RemoteAppSettings reads back through reflection.
 */
using System;

namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RemoteSettingAttribute : Attribute
    {
        public string Key;
        public SettingsCategories Category;
        public string DefaultValue;
        public bool IsGroupConfigurable;
        public string FeatureFlag;
        public bool Cachable;

        /// <summary>
        /// Optional arguments default to not group-configurable, an empty feature flag and not
        /// cachable, so positional calls depend on this parameter order.
        /// </summary>
        public RemoteSettingAttribute(string key, SettingsCategories category, string defaultValue, bool isGroupConfigurable = false, string featureFlag = "", bool cachable = false)
        {
            Key = key;
            Category = category;
            DefaultValue = defaultValue;
            IsGroupConfigurable = isGroupConfigurable;
            FeatureFlag = featureFlag;
            Cachable = cachable;
        }
    }
}
