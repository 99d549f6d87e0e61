using Microsoft.AspNetCore.Components;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
/// <summary>
/// Event arguments for <see cref="ResourceInitializationManager"/>
/// </summary>
/// <param name="id"></param>
/// <param name="state"></param>
internal class ResourceInitializationStateUpdatedEventArgs(string id, ResourceInitializationState state)
    : EventArgs
{
    public readonly string Id = id;
    public readonly ResourceInitializationState State = state;

}
