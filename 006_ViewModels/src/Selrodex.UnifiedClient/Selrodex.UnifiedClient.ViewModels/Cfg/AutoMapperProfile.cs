/*
 * Registers AutoMapper profiles that convert service-layer models into view-model data models, and
 * back again for annotation items and app settings. Each profile declares its maps in its
 * constructor, so the maps apply once the profile is added to a mapper configuration.
 */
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
            // Only annotation items map in both directions; users, sets and set types map one way.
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
            // The drive URL is filled straight from the drive id, and the meeting lists and the
            // sources JSON are not mapped.
            var toDM = CreateMap<Services.Models.AppConfiguration.RemoteAppSettings, RemoteAppSettingsDM>()
                .ForMember(d => d.KnowledgeCaptureDriveUrl, o => o.MapFrom(s => s.KnowledgeCaptureDriveId))
                .ForMember(d => d.IdaAllDocumentSourcesJson, o => o.Ignore())
                .ForMember(d => d.InstantMeetings, o => o.Ignore())
                .ForMember(d => d.ScheduledMeetings, o => o.Ignore());
            // The lists of group setting changes are worked out by the data model, not read from the settings.
            foreach (var changes in typeof(RemoteAppSettingsDM).GetProperties().Where(p => p.PropertyType == typeof(List<SettingChange>)))
            {
                // Matching by property type through reflection ignores every List<SettingChange>
                // property without naming each one.
                toDM.ForMember(changes.Name, o => o.Ignore());
            }
            // Settings flowing back skip the drive id and several service-only members, plus the
            // indexer named Item.
            CreateMap<RemoteAppSettingsDM, Services.Models.AppConfiguration.RemoteAppSettings>()
                .ForMember(d => d.KnowledgeCaptureDriveId, o => o.Ignore())
                .ForMember(d => d.ApplicationInsightsConnectionString, o => o.Ignore())
                .ForMember(d => d.AllowEnvironmentSwitching, o => o.Ignore())
                .ForMember(d => d.Capacity, o => o.Ignore())
                .ForMember("Item", o => o.Ignore())
                .ForAllMembers(opts =>
                {
                    opts.AllowNull();
                    // Null source members keep their null instead of a substituted default, then
                    // are skipped, so the existing target value stays unchanged.
                    opts.Condition((src, dest, srcMember) => srcMember != null);
                });

            CreateMap<Services.Models.AppConfiguration.MicrosoftPermissions, Models.AppConfiguration.MicrosoftPermissionsDM>().ReverseMap();

            // An open generic map covers EffectiveAppSetting for any type argument, both ways.
            CreateMap(typeof(Services.Models.AppConfiguration.EffectiveAppSetting<>), typeof(EffectiveAppSettingDM<>)).ReverseMap();

            CreateMap<Services.Models.AppConfiguration.SettingsCategories, SettingsCategoriesDM>().ReverseMap();
        }
    }
    
}
