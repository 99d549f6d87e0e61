using AutoMapper;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class PowerBIEmbeddableProfile : Profile
    {
        public PowerBIEmbeddableProfile()
        {
            //to dm
            CreateMap<Services.Models.Analytics.PowerBIEmbeddable, Models.Analytics.PowerBIEmbeddableDM>();            
        }
    }

    public class AnnotationProfile : Profile
    {
        public AnnotationProfile()
        {
            //to dm
            CreateMap<Services.Models.Annotation.AnnotationItem, Models.AnnotationItemDM>();
            CreateMap<Models.AnnotationItemDM,Services.Models.Annotation.AnnotationItem>();
            CreateMap<Services.Models.Annotation.AnnotationUser, Models.AnnotationUserDM>();
            CreateMap<Services.Models.Annotation.AnnotationSet, Models.AnnotationSetDM>();            
            CreateMap<Services.Models.Annotation.AnnotationSetType, Models.AnnotationSetTypeDM>();            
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

            CreateMap<Services.Models.AppConfiguration.MicrosoftPermissions, Models.AppConfiguration.MicrosoftPermissionsDM>().ReverseMap();

            CreateMap(typeof(Services.Models.AppConfiguration.EffectiveAppSetting<>), typeof(EffectiveAppSettingDM<>)).ReverseMap();

            CreateMap<Services.Models.AppConfiguration.SettingsCategories, SettingsCategoriesDM>().ReverseMap();
        }
    }
    
}
