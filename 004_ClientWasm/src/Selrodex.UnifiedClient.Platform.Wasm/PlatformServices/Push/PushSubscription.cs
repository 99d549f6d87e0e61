/*
 * Holds a web push subscription as its endpoint, optional expiry time, and P256DH and Auth keys;
 * strings default to empty and Keys to a new object.
 */
namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class PushSubscription
    {
        public string Endpoint { get; set; } = string.Empty;
        public DateTime? ExpirationTime { get; set; }
        public PushSubscriptionKeys Keys { get; set; } = new PushSubscriptionKeys();
    }

    public class PushSubscriptionKeys
    {
        public string P256DH { get; set; } = string.Empty;
        public string Auth { get; set; } = string.Empty;
    }
}
