namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>The addresses the identity provider sends the user back to.</summary>
public interface IAuthRoutesProvider
{
    string RedirectUri { get; }

    string PostLogoutRedirectUri { get; }
}
