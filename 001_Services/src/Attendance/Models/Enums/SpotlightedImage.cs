using System.Text.Json.Serialization;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public class SpotlightedImage
{
    private const string SplitChar = "|";

    /// <summary>
    /// Indicates how the image being spotlighted should be loaded
    /// </summary>
    [JsonIgnore]
    public SpotlightImageLoadStatus LoadStatus { get; set; }

    /// <summary>
    /// Tenant ID the spotlighted image exists under
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Collection ID of the image being spotlighted
    /// </summary>
    public string CollectionId { get; set; } = string.Empty;

    /// <summary>
    /// Image ID of the image being spotlighted
    /// </summary>
    public string ImageId { get; set; } = string.Empty;

    /// <summary>
    /// Relative URL of the image being spotlighted. Starts at the service root
    /// </summary>
    public string FullURL { get; set; } = string.Empty;

    /// <summary>
    /// Spotlight ID of the image being spotlighted. This is a unique identifier for the image spotlight and is
    /// different than a collection ID. This id will change when switching to a new image. A client can store
    /// this ID and use it to compare with future spotlight events to see it already received a newly spotlighted image.
    /// </summary>
    public string SpotlightId { get; set; } = string.Empty;

    /// <summary>
    /// Drive ID is used to store token information for the spotlight
    /// </summary>
    public string DriveId { get; set; } = string.Empty;

    /// <summary>
    /// Token that grants a guest user to view the image being spotlighted
    /// </summary>
    public string GuestToken { get; set; } = string.Empty;

    [JsonIgnore] public string Key => CollectionId + SplitChar + ImageId;

    /// <summary>
    /// Base64 encoded bytes of the image
    /// </summary>
    [JsonIgnore]
    public string Image { get; set; } = string.Empty;

    public SpotlightedImage(string userId, string cid, string iid, string fullUrl, string driveId, string? uuid = null)
    {
        UserId = userId;
        CollectionId = cid;
        ImageId = iid;
        FullURL = fullUrl;
        SpotlightId = uuid ?? Guid.NewGuid().ToString();
        DriveId = driveId;
    }

    public SpotlightedImage()
    {
    }

    public static SpotlightedImage? FromKey(string key, string userid, string fullUrl, string uuid)
    {
        var split = key.Split(SplitChar);
        if (split is { Length: 2 })
        {
            return new SpotlightedImage(userid, split[0], split[1], fullUrl, string.Empty, uuid);
        }

        return null;
    }

    public static SpotlightImageLoadStatus MapImageFailureReason(ImageFailureReason reason)
    {
        switch (reason)
        {
            case ImageFailureReason.AccessDenied:
                return SpotlightImageLoadStatus.AccessDenied;
            case ImageFailureReason.NotFound:
                return SpotlightImageLoadStatus.NotFound;
            case ImageFailureReason.Unknown:
            default:
                return SpotlightImageLoadStatus.UnknownError;
        }
    }
}
