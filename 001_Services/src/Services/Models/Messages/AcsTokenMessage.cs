/*
 * Carries a message type with an optional user id, access token and display name. The one-argument
 * constructor leaves all three strings empty rather than null; the four-argument one stores what
 * it is given, nulls included.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public class AcsTokenMessage
    {
        public AcsTokenMessage(AcsTokenMessageType type)
        {
            Type = type;
        }

        public AcsTokenMessage(AcsTokenMessageType type, string acsUserId, string acsAccessToken, string acsDisplayName)
        {
            Type = type;
            AcsUserId = acsUserId;
            AcsAccessToken = acsAccessToken;
            AcsDisplayName = acsDisplayName;
        }

        public AcsTokenMessageType Type { get; }

        public string AcsUserId { get; } = string.Empty;

        public string AcsAccessToken { get; } = string.Empty;

        public string AcsDisplayName { get; } = string.Empty;
    }
}
