/*
 * Identifies a set of annotations by a string id whose prefix encodes the set type, and keeps the
 * users attached to the set. One constructor builds the id from a type and an optional id; the
 * other reads the type back from the id's prefix. An id built for Image, Spotlight or SharedScreen
 * maps back to that type, while a camera- or unknown- id is read back as Camera.
 */
namespace Selrodex.UnifiedClient.Services.Models.Annotation
{
    /// <summary>
    /// All known annotation for a given annotation-set identifier (ie. one image or shared screen)
    /// </summary>
    public class AnnotationSet
    {
        internal const string SetTypeCameraPrefix = "camera-";
        internal const string SetTypeImagePrefix = "image-";
        internal const string SetTypeSpotlightPrefix = "spotlight-";
        internal const string SetTypeSharedScreenPrefix = "sharedscreen-";

        public AnnotationSet()
        {
        }

        /// <summary>
        /// Builds the id as prefix plus the given id, or plus a new Guid when the given id is null,
        /// empty or whitespace. Example: Image with "abc" gives "image-abc". A type not handled by
        /// the switch gets the "unknown-" prefix.
        /// </summary>
        public AnnotationSet(AnnotationSetType type, string providedId = null)
        {
            AnnotationType = type;
            var setIdPrefix = "unknown-";
            switch (type)
            {
                case AnnotationSetType.Camera:
                    setIdPrefix = SetTypeCameraPrefix;
                    break;
                case AnnotationSetType.Image:
                    setIdPrefix = SetTypeImagePrefix;
                    break;
                case AnnotationSetType.Spotlight:
                    setIdPrefix = SetTypeSpotlightPrefix;
                    break;
                case AnnotationSetType.SharedScreen:
                    setIdPrefix = SetTypeSharedScreenPrefix;
                    break;
            }
            Id = setIdPrefix + (!string.IsNullOrWhiteSpace(providedId) ? providedId : Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Checks prefixes in the order image, spotlight, shared screen; any other id, including
        /// camera-, unknown- and ids with no known prefix, is treated as Camera. A null id throws
        /// when StartsWith is called.
        /// </summary>
        public AnnotationSet(string fullSetId)
        {
            Id = fullSetId;
            if (Id.StartsWith(SetTypeImagePrefix))
            {
                AnnotationType = AnnotationSetType.Image;
            }
            else if (Id.StartsWith(SetTypeSpotlightPrefix))
            {
                AnnotationType = AnnotationSetType.Spotlight;
            }
            else if (Id.StartsWith(SetTypeSharedScreenPrefix))
            {
                AnnotationType = AnnotationSetType.SharedScreen;
            }
            else
            {
                AnnotationType = AnnotationSetType.Camera;
            }
        }
        public AnnotationSetType AnnotationType { get; set; }

        public string Id { get; set; } = string.Empty;

        public List<AnnotationUser> Users { get; set; } = new List<AnnotationUser>();

        /// <summary>
        /// True only for Spotlight and SharedScreen sets.
        /// </summary>
        public bool IsCallBased => AnnotationType is AnnotationSetType.Spotlight or AnnotationSetType.SharedScreen;
    }
}
