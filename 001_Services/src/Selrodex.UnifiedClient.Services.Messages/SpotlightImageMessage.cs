/*
 * Message about a spotlighted image, carrying its type, the image and an InitiatedLocally flag,
 * all set once in the constructor.
 */
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Messages;

public class SpotlightImageMessage
{
    public SpotlightImageMessage(SpotlightImageMessageType type, SpotlightedImage spotlightedImage, bool initiatedLocally)
    {
        Type = type;
        SpotlightedImage = spotlightedImage;
        InitiatedLocally = initiatedLocally;
    }

    public SpotlightImageMessageType Type { get; }

    public SpotlightedImage SpotlightedImage { get; }

    public bool InitiatedLocally { get; }
}
