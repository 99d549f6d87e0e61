namespace Selrodex.UnifiedClient.Services;

using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using Utility.Extensions;

/// <seealso cref="Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider" />
public class UCAuthenticationStateProvider : AuthenticationStateProvider
{
    /// <summary>
    /// The authentication service
    /// </summary>
    private readonly IAuthService authService;

    /// <summary>
    /// The user
    /// </summary>
    private ClaimsPrincipal user;

    /// <summary>
    /// Initializes a new instance of the <see cref="UCAuthenticationStateProvider" /> class.
    /// </summary>
    /// <param name="authService">The authentication service.</param>
    public UCAuthenticationStateProvider(IAuthService authService, IMessengerService messengerService)
    {
        this.authService = authService;
        
        this.authService.RegisterPropertyChangedCallback(nameof(IAuthService.User), ClaimsUserChanged);
        // The feature-flag policies are decided again once the app configuration is loaded or changed.
        messengerService.Register<UCAuthenticationStateProvider, Messages.AppConfigurationMessage>(this, (r, _) => r.ClaimsUserChanged());
    }

    /// <summary>
    /// Gets the authentication state.
    /// </summary>
    /// <returns>The authentication state.</returns>
    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var claimsPrincipal = await authService.GetClaimsPrincipalAsync();

        user = claimsPrincipal ?? authService.ClaimsUser;
        
        return new AuthenticationState(user ?? new ClaimsPrincipal());
    }

    /// <summary>
    /// Handles when the claims user changed.
    /// </summary>
    private void ClaimsUserChanged()
    {
        NotifyAuthenticationStateChanged(
            Task.FromResult(new AuthenticationState(authService.ClaimsUser ?? new ClaimsPrincipal())));
    }
}
