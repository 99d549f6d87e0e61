/*
 * Runs a whole session on its own host created with SignIn set to false, so it starts signed out
 * and shares no state with the "app" collection. It signs in, waits for configuration, checks the
 * user, then checks each authorization policy against the signed-in principal before signing out.
 * Finally it confirms that both the auth service and the authentication state provider dropped the
 * session.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Sign in through the BFF, the gates that follow from it, and sign out.</summary>
public class SignInTests
{
    [Fact]
    public async Task SignInOpensTheRoleAndFlagGatesKeepsTheLicenceGatesClosedAndSignOutEndsTheSession()
    {
        var app = new AppHost { SignIn = false };
        await app.InitializeAsync();
        var auth = app.Get<IAuthService>();
        // Listening starts before LoginAsync so a Configured message sent during sign-in isn't
        // missed; awaiting it afterwards ensures configuration finished before the gates are
        // checked.
        var configured = app.MessageAsync<AppConfigurationMessage>(m => m.Type == AppConfigurationMessageType.Configured);
        await auth.LoginAsync();
        await configured;
        Assert.True(auth.IsLoggedIn);
        Assert.Equal("Alex Wilber", auth.User?.DisplayName);

        var policies = app.Get<IAuthorizationPolicyProvider>();
        // Each pair is a policy name and whether it must authorize; the first entry selects the
        // default policy.
        foreach (var (name, open) in new[] { ("", true), ("Flow", true), ("ScheduleMeetings", true), ("Ida", false), ("ExternalApplications", false) })
        {
            var policy = name == "" ? await policies.GetDefaultPolicyAsync() : (await policies.GetPolicyAsync(name))!;
            // The policy name is the assertion message, so a failure names the gate.
            Assert.True(open == (await app.Get<IAuthorizationService>().AuthorizeAsync(auth.ClaimsUser!, null, policy)).Succeeded, name);
        }

        var state = app.Get<AuthenticationStateProvider>();
        Assert.True((await state.GetAuthenticationStateAsync()).User.Identity?.IsAuthenticated);

        await auth.LogoutAsync();
        Assert.False(auth.IsLoggedIn);
        Assert.Null(await auth.GetClaimsPrincipalAsync());
        // A missing identity counts as not authenticated.
        Assert.False((await state.GetAuthenticationStateAsync()).User.Identity?.IsAuthenticated ?? false);
        // Disposed by hand because this host is not a shared fixture.
        await app.DisposeAsync();
    }
}
