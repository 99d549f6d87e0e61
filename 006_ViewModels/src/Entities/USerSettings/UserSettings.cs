/*
 * Holds the selected app theme as the DM form of user settings.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public class UserSettingsDM
{
    public AppThemeDM AppTheme { get; set; }
}
