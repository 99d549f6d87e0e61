namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Sign-in state and commands of the Flow identity.</summary>
public interface IFlowAuthenticationViewModel : IAuthenticationViewModel
{
}
