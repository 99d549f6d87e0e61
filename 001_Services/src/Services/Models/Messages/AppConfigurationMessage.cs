/*
 * Pairs a message type with an optional set of changed remote settings, null when none are passed;
 * both are fixed at construction.
 */
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class AppConfigurationMessage
    {
        public AppConfigurationMessage(AppConfigurationMessageType type, RemoteAppSettings changes = null)
        {
            Type = type;
            Changes = changes;
        }

        public AppConfigurationMessageType Type { get; }
        public RemoteAppSettings Changes { get; }
    }
}
