/*
 * Pairs a participant id with its capability list and answers lookups by type by scanning that
 * list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public readonly record struct ParticipantControlCapabilities
{
    public string ParticipantId { get; init;  }
    
    public IReadOnlyList<ParticipantControlCapability> Capabilities { get; init; }

    public ParticipantControlCapabilities(string participantId, IReadOnlyList<ParticipantControlCapability> capabilities)
    {
        ParticipantId = participantId;
        Capabilities = capabilities;
    }

    /// <summary>
    /// True only when an entry of this type is also enabled; a type missing from the list gives
    /// false.
    /// </summary>
    public bool HasCapabilityEnabled(ParticipantControlCapabilityType capabilityType)
    {
        return Capabilities.Any(capability => capability.CapabilityType == capabilityType && capability.Enabled);
    }
    
    public bool TryGetCapability(ParticipantControlCapabilityType capabilityType, out ParticipantControlCapability? participantControlCapability)
    {
        participantControlCapability = null;
        // The list is copied to use FindIndex, and if a type repeats, the first match wins; the
        // out value stays null when nothing matches.
        var index = Capabilities.ToList().FindIndex(capability => capability.CapabilityType == capabilityType);
        if (index >= 0)
        {
            participantControlCapability = Capabilities[index];
            return true;
        }
        return false;
    }
}
