/*
 * Models which remote-control abilities a participant grants. Each ability is a capability type
 * with enabled and consent flags, and each participant holds a list of these. Lookups search the
 * list by capability type. An AutoMapper profile maps the enum, the single capability and the
 * per-participant set to and from the communications library's types.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public readonly record struct ParticipantControlCapability
{
    public ParticipantControlCapabilityType CapabilityType { get; init; }

    public bool Enabled { get; init; }

    public bool ConsentRequired { get; init; }

    /// <summary>
    /// A capability built with only its type starts disabled and needing consent (enabled false,
    /// consentRequired true).
    /// </summary>
    public ParticipantControlCapability(
        ParticipantControlCapabilityType capabilityType,
        bool enabled = false,
        bool consentRequired = true)
    {
        CapabilityType = capabilityType;
        Enabled = enabled;
        ConsentRequired = consentRequired;
    }
}

public readonly record struct ParticipantControlCapabilities
{
    public string ParticipantId { get; init; }

    public IReadOnlyList<ParticipantControlCapability> Capabilities { get; init; }

    public ParticipantControlCapabilities(
        string participantId,
        IReadOnlyList<ParticipantControlCapability> capabilities)
    {
        ParticipantId = participantId;
        Capabilities = capabilities;
    }

    /// <summary>
    /// True only if some entry has the type and is enabled; a matching but disabled entry gives
    /// false.
    /// </summary>
    public bool HasCapabilityEnabled(ParticipantControlCapabilityType capabilityType) =>
        Capabilities.Any(capability => capability.CapabilityType == capabilityType && capability.Enabled);

    public bool TryGetCapability(ParticipantControlCapabilityType capabilityType, out ParticipantControlCapability? participantControlCapability)
    {
        participantControlCapability = null;
        
        // The list is copied with ToList so FindIndex can be used; with duplicate types, the first
        // entry wins.
        var index = Capabilities.ToList().FindIndex(capability => capability.CapabilityType == capabilityType);

        if (index >= 0)
        {
            // The same index in the original list gives the matched entry; on a miss the out value
            // stays null.
            participantControlCapability = Capabilities[index];

            return true;
        }

        return false;
    }
}

public class RemoteParticipantControlCapabilitiesModelsProfile : Profile
{
    public RemoteParticipantControlCapabilitiesModelsProfile()
    {
        // The enum map is registered as well, so the CapabilityType inside each list entry
        // converts during nested mapping.
        CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.ParticipantControlCapabilityType, ParticipantControlCapabilityType>().ReverseMap();
        CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.ParticipantControlCapability, ParticipantControlCapability>().ReverseMap();
        CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.ParticipantControlCapabilities, ParticipantControlCapabilities>().ReverseMap();
    }
}
