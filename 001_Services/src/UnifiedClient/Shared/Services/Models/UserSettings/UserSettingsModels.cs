/*
 * App colour themes: light, dark, or follow the system setting.
 */
using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.Services.Models.UserSettings
{
    public enum AppTheme
    {
        Light,
        Dark,
        UseSystemSettings
    }
}
