using AutoMapper;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class PowerBIEmbeddableProfile : Profile
    {
        public PowerBIEmbeddableProfile()
        {
            //to dm
            CreateMap<Services.Models.Analytics.PowerBIEmbeddable, ViewModels.Models.Analytics.PowerBIEmbeddableDM>();            
        }
    }

    public class AnnotationProfile : Profile
    {
        public AnnotationProfile()
        {
            //to dm
            CreateMap<Services.Models.Annotation.AnnotationItem, ViewModels.Models.AnnotationItemDM>();
            CreateMap<ViewModels.Models.AnnotationItemDM,Services.Models.Annotation.AnnotationItem>();
            CreateMap<Services.Models.Annotation.AnnotationUser, ViewModels.Models.AnnotationUserDM>();
            CreateMap<Services.Models.Annotation.AnnotationSet, ViewModels.Models.AnnotationSetDM>();            
            CreateMap<Services.Models.Annotation.AnnotationSetType, ViewModels.Models.AnnotationSetTypeDM>();            
        }
    }

    public class AppSettingsProfile : Profile
    {
        public AppSettingsProfile()
        {
            CreateMap<Services.Models.AppConfiguration.RemoteAppSettings, RemoteAppSettingsDM>();
            CreateMap<RemoteAppSettingsDM, Services.Models.AppConfiguration.RemoteAppSettings>()
                .ForAllMembers(opts =>
                {
                    opts.AllowNull();
                    opts.Condition((src, dest, srcMember) => srcMember != null);
                });

            CreateMap<Services.Models.AppConfiguration.MicrosoftPermissions, ViewModels.Models.AppConfiguration.MicrosoftPermissionsDM>().ReverseMap();

            CreateMap(typeof(Services.Models.AppConfiguration.EffectiveAppSetting<>), typeof(EffectiveAppSettingDM<>)).ReverseMap();

            CreateMap<Services.Models.AppConfiguration.SettingsCategories, SettingsCategoriesDM>().ReverseMap();
        }
    }
    
}
