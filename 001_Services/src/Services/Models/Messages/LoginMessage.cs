/*
 * Pairs a login message type with an optional user that is null when omitted; both are read-only.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public class LoginMessage
    {
        public LoginMessage(LoginMessageType type, Models.User? user = null)
        {
            Type = type;
            User = user;
        }

        public LoginMessageType Type { get; }
        public Models.User? User { get; }
    }
}
