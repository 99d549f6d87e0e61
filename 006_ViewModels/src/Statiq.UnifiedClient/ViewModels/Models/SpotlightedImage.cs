/*
 * Holds the view-side state of a spotlighted image: its identifiers, URL and image data, load
 * status and a display scaling mode. AutoMapper fills it from the service-layer SpotlightedImage
 * but skips ScalingMode. Update copies all stored properties in place, and Equals compares that
 * same set, so a new property must be added to both.
 */
using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call
{
    public enum ScalingMode
    {
        Original,
        Fit,
        Stretch
    }

    public sealed class SpotlightedImageDM : IEquatable<SpotlightedImageDM>
    {
        public string UserId { get; set; } = string.Empty;
        public string CollectionId { get; set; } = string.Empty;
        public string ImageId { get; set; } = string.Empty;
        public string FullURL { get; set; } = string.Empty;
        public string SpotlightId { get; set; } = string.Empty;
        public string DriveId { get; set; } = string.Empty;
        public string Image { get; set; } = string.Empty;
        public SpotlightImageLoadStatusDM LoadStatus { get; set; }
        /// <summary>
        /// True only for UnknownError, NotFound and AccessDenied; any other status counts as no
        /// error.
        /// </summary>
        public bool LoadError => LoadStatus == SpotlightImageLoadStatusDM.UnknownError || LoadStatus == SpotlightImageLoadStatusDM.NotFound || LoadStatus == SpotlightImageLoadStatusDM.AccessDenied;
        public ScalingMode ScalingMode { get; set; } = ScalingMode.Fit;

        /// <summary>
        /// Copies values into this existing object, so anyone holding this reference sees the new
        /// state without swapping objects.
        /// </summary>
        public void Update(SpotlightedImageDM source)
        {
            UserId = source.UserId;
            CollectionId = source.CollectionId;
            ImageId = source.ImageId;
            FullURL = source.FullURL;
            SpotlightId = source.SpotlightId;
            DriveId = source.DriveId;
            Image = source.Image;
            LoadStatus = source.LoadStatus;
            ScalingMode = source.ScalingMode;
        }

        /// <summary>
        /// Compares all nine stored properties, with ordinal equality for the strings; LoadError is
        /// derived from LoadStatus, so it is not compared separately.
        /// </summary>
        public bool Equals(SpotlightedImageDM? other)
        {
            return other != null &&
                UserId == other.UserId &&
                CollectionId == other.CollectionId &&
                ImageId == other.ImageId &&
                FullURL == other.FullURL &&
                SpotlightId == other.SpotlightId &&
                DriveId == other.DriveId &&
                Image == other.Image &&
                LoadStatus == other.LoadStatus &&
                ScalingMode == other.ScalingMode;
        }
    }

    public class SpotlightImageProfile : Profile
    {
        public SpotlightImageProfile()
        {
            // With ScalingMode excluded, a newly mapped object keeps Fit, and mapping onto an
            // existing object keeps its current mode.
            CreateMap<SpotlightedImage, SpotlightedImageDM>().ForMember(d => d.ScalingMode, o => o.Ignore());
            CreateMap<SpotlightImageNotificationCode, SpotlightImageCodeDM>();
        }
    }
}
