/*
 * Holds a fixed set of participant control capabilities. The internal constructor seeds
 * microphone, camera, flashlight and recording entries, each disabled with consent required. The
 * nested builder is the public way to change them: it forwards each SetCapability call to the
 * private method on its one instance and returns itself for chaining. Build hands back that
 * instance, and Capabilities copies its current values into a new list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public class ParticipantControlOptions
{
    public class ParticipantControlOptionsBuilder
    {
        public ParticipantControlOptionsBuilder SetCapability(ParticipantControlCapabilityType capabilityType, bool enabled=false, bool consentRequired=true)
        {
            _options.SetCapability(capabilityType, enabled, consentRequired);
            return this;
        }
        
        /// <summary>
        /// Returns the same instance the builder has been filling, so repeated calls give one
        /// shared object.
        /// </summary>
        public ParticipantControlOptions Build()
        {
            return _options;
        }
        
        private readonly ParticipantControlOptions _options = new ParticipantControlOptions();
    }
    
    private readonly Dictionary<ParticipantControlCapabilityType, ParticipantControlCapability> _capabilities;
    
    /// <summary>
    /// Each read builds a new list, so a list already handed out does not reflect later changes.
    /// </summary>
    public IReadOnlyList<ParticipantControlCapability> Capabilities => _capabilities.Values.ToList();
    
    internal ParticipantControlOptions()
    {
        _capabilities = new Dictionary<ParticipantControlCapabilityType, ParticipantControlCapability>
        {
            {ParticipantControlCapabilityType.MicrophoneControl, new ParticipantControlCapability(ParticipantControlCapabilityType.MicrophoneControl, consentRequired:true)},
            {ParticipantControlCapabilityType.CameraControl, new ParticipantControlCapability(ParticipantControlCapabilityType.CameraControl, consentRequired:true)},
            {ParticipantControlCapabilityType.FlashlightControl, new ParticipantControlCapability(ParticipantControlCapabilityType.FlashlightControl, consentRequired:true)},
            {ParticipantControlCapabilityType.RecordingControl, new ParticipantControlCapability(ParticipantControlCapabilityType.RecordingControl, consentRequired:true)}
        };
    }
    
    /// <summary>
    /// Types not seeded by the constructor are ignored, so the set never grows past its four
    /// entries. An existing entry is replaced by a new struct; for example,
    /// SetCapability(CameraControl, true, false) leaves camera enabled with no consent required.
    /// </summary>
    private void SetCapability(ParticipantControlCapabilityType capabilityType, bool enabled=false, bool consentRequired=true)
    {
        if (_capabilities.ContainsKey(capabilityType))
        {
            _capabilities[capabilityType] = new ParticipantControlCapability(capabilityType, enabled, consentRequired);
        }
    }
}
