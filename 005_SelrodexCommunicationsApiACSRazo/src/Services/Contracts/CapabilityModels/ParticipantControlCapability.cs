/*
 * Immutable record of one control capability: its type, whether it is enabled and whether consent
 * is needed. The constructor defaults to disabled with consent required.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public readonly record struct ParticipantControlCapability
{
    public ParticipantControlCapabilityType CapabilityType { get; init;  }
    
    public bool Enabled { get; init;  }
    
    public bool ConsentRequired { get; init;  }
    
    public ParticipantControlCapability(ParticipantControlCapabilityType capabilityType, bool enabled=false, bool consentRequired=true)
    {
        CapabilityType = capabilityType;
        Enabled = enabled;
        ConsentRequired = consentRequired;
    }
}
