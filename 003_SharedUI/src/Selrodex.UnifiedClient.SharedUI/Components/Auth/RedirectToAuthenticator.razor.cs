/*
 * Renders no markup. On each render outside the /authentication base page, it sends the user to
 * the login route when the view model holds an authorization request, or to the logout route when
 * it holds a revocation request. The current URI is passed as the history entry state of that
 * navigation.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
    public class RedirectToAuthenticator : NowComponent, IDisposable
    {
        [Inject]
        private NavigationManager _navigationManager { get; init; } = default!;

        [Inject]
        private IAuthenticatorViewModel viewModel { get; set; } = default!;

        protected override void OnInitialized()
        {
            InitializeTracking("auth", new[] { "redirect" });
            SetBindingContext(viewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The base-page check stops the redirect from firing again once the user is already on
            // an authentication route.
            if (!_navigationManager.IsOnBasePage("/authentication"))
            {
                var navOptions = new NavigationOptions() { HistoryEntryState = _navigationManager.Uri };

                // Login wins when both requests are present; when neither is present, no
                // navigation happens.
                if (!string.IsNullOrWhiteSpace(viewModel.AuthorizationRequest))
                {
                    _navigationManager.NavigateTo("/authentication/login", navOptions);
                }
                else if (!string.IsNullOrWhiteSpace(viewModel.RevocationRequest))
                {
                    _navigationManager.NavigateTo("/authentication/logout", navOptions);
                }
            }
        }

    }
}
