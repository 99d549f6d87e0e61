/*
 * Initialization lifecycle states, plus NotAvailable and Failed outcomes.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

internal enum ResourceInitializationState
{
    Uninitialized,
    Initializing,
    Initialized,
    Deinitializing,
    NotAvailable,
    Failed
}
