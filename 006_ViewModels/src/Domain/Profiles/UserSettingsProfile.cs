/*
 * Registers two-way AutoMapper maps between the settings and theme types and their DM
 * counterparts.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.UserSettings;

namespace Selrodex.UnifiedClient.ViewModels;

public class UserSettingsProfile : Profile
{
    public UserSettingsProfile()
    {
        CreateMap<UserSettings, UserSettingsDM>()
            .ReverseMap();
        CreateMap<AppTheme, AppThemeDM>()
            .ReverseMap();
    }
}
