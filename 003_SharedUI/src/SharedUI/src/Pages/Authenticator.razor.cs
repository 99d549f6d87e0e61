// Ignore Spelling: Authenticator

using System;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[AllowAnonymous]
[Layout(typeof(DefaultLayout))]
[Route("/authentication/{action}")]
public partial class Authenticator : NowComponent, IDisposable
{
    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    private IStateManager _stateManager { get; set; } = null!;

    [Inject]
    private IAuthenticatorViewModel vm { get; set; } = null!;

    [Parameter]
    public string? Action { get; set; }

    private string Context = "Authenticator";

    /// <summary>
    /// Dispatches on the route's action segment. Login and logout save the current history entry
    /// state and then do a full reload to the view model's request URL. Callback and failure routes
    /// finish the flow through the view model and then return to the saved URL.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        switch (Action)
        {
            case AuthenticatorActions.LogIn:
            case AuthenticatorActions.LogOut:
            {
                // This is saved before forceLoad reloads the application, so GetReturnUrl can read
                // it back under the same key and context after the callback route is reached.
                await _stateManager.SetItemAsync("HistoryEntryState", _navigationManager.HistoryEntryState, Context);

                var navigationUrl = Action == AuthenticatorActions.LogIn ?
                    vm.AuthorizationRequest : vm.RevocationRequest;
                // replace: true keeps the login or logout route itself out of the browser history.
                _navigationManager.NavigateTo(navigationUrl!, forceLoad: true, replace: true);

                break;
            }
            case AuthenticatorActions.LogInCallback:
            case AuthenticatorActions.LogInFailed:
                // Both the callback and the failure route go through the same completion command,
                // which receives the full current URI. Both then navigate to the return URL
                // without a reload.
                await vm.CompleteAuthorizationCommand.ExecuteAsync(_navigationManager.Uri);
                _navigationManager.NavigateTo(await GetReturnUrl(), forceLoad: false, replace: false);
                break;
            case AuthenticatorActions.LogOutCallback:
            case AuthenticatorActions.LogOutFailed:
            case AuthenticatorActions.LogOutSucceeded:
                await vm.CompleteRevocationCommand.ExecuteAsync(null);
                _navigationManager.NavigateTo(await GetReturnUrl(), forceLoad: false, replace: false);
                break;
            // An unknown action is only written to the console. No navigation happens, so the page
            // stays on its current route.
            default:
                Console.WriteLine($"Invalid authentication action '{Action}'.");
                break;
        }

        await Task.CompletedTask;
    }

    protected override void OnInitialized()
    {
        InitializeTracking("pages", new[] { "authenticator" });
        SetBindingContext(vm);
    }

    public void Dispose() => base.Dispose();

    /// <summary>
    /// Reads the stored value back using the key and context used when saving it. For example, a
    /// saved value equal to BaseUri followed by "chats" is returned unchanged. An empty value, or
    /// one pointing at another origin, yields BaseUri. The prefix check is ordinal and therefore
    /// case-sensitive.
    /// </summary>
    private async Task<string> GetReturnUrl()
    {
        var returnUrl = await _stateManager
            .GetItemAsync<string>("HistoryEntryState", defaultValue: string.Empty, Context);

        if (string.IsNullOrWhiteSpace(returnUrl) ||
            !returnUrl.StartsWith(_navigationManager.BaseUri, StringComparison.Ordinal))
        {
            // An empty return URL or one outside this application
            // falls back to the base URL of the current page.
            returnUrl = _navigationManager.BaseUri;
        }

        return returnUrl;
    }

    /// <summary>
    /// These are the route segment values that OnParametersSetAsync recognizes. LogOutSucceeded
    /// maps to "logged-out", not to a "logout-succeeded" form.
    /// </summary>
    private static class AuthenticatorActions
    {
        public const string LogIn = "login";
        public const string LogInCallback = "login-callback";
        public const string LogInFailed = "login-failed";
        public const string LogOut = "logout";
        public const string LogOutCallback = "logout-callback";
        public const string LogOutFailed = "logout-failed";
        public const string LogOutSucceeded = "logged-out";
    }
}
