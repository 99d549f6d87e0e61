/*
 * Marks a property as a remote setting that each group can configure, by always passing true for
 * that flag to the RemoteSettingAttribute base constructor.
 */
using System;

namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration
{
    [AttributeUsage(AttributeTargets.Property)]
    class GroupConfigurableRemoteSettingAttribute : RemoteSettingAttribute
    {
        public GroupConfigurableRemoteSettingAttribute(string key, SettingsCategories category, string defaultValue, string featureFlag = "", bool cachable = false)
        : base(key, category, defaultValue, true, featureFlag, cachable)
        { }
    }
}
