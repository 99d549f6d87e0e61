/*
 * Message types for a spotlight image stopping, stopped or being updated.
 */
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum SpotlightImageMessageType
    {
        SpotlightStopping,
        SpotlightStopped,
        SpotlightUpdated
    }
}
