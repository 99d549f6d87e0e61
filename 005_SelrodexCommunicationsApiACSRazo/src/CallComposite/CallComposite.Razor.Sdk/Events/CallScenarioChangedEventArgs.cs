using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.CallScenarioChanged"/>.
    /// </summary>
    public class CallScenarioChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Defines the scenario wherein call was initiated.
        /// </summary>
        public readonly CallInformationScenario CallScenario;
        
        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CallScenarioChangedEventArgs(CallInformationScenario callScenario)
        {
            CallScenario = callScenario;
        }
    }
}
