namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Sign-in state and commands of the Microsoft identity.</summary>
public interface IMicrosoftAuthenticationViewModel : IAuthenticationViewModel
{
}
