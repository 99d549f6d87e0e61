/*
 * Wraps AuthenticationView in an AuthorizeView limited to the Flow policy and passes the injected
 * flow view model as its authentication view model. The caller's Authorized and NotAuthorized
 * fragments are forwarded to AuthenticationView, so neither appears unless the Flow policy passes;
 * otherwise nothing is rendered.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
    public class FlowAuthenticationView : NowComponent, IDisposable
    {
        [Inject]
        private IFlowAuthenticationViewModel vm { get; set; } = default!;

        [Parameter]
        public RenderFragment? Authorized { get; set; }

        [Parameter]
        public RenderFragment? NotAuthorized { get; set; }

        protected override void OnInitialized()
        {
            InitializeTracking("auth", new[] { "flowView" });
            SetBindingContext(vm);
        }

        /// <summary>
        /// Forwards to the base Dispose; because IDisposable is re-declared on the class, the
        /// interface maps to this method.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "Flow");
            // The AuthenticationState context is unused; only the policy check decides whether
            // this fragment renders.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => view =>
            {
                view.OpenComponent<AuthenticationView>(3);
                view.AddComponentParameter(4, "AuthenticationViewModel", (IAuthenticationViewModel)vm);
                view.AddAttribute(5, "Authorized", (RenderFragment)(content => content.AddContent(6, Authorized)));
                view.AddAttribute(7, "NotAuthorized", (RenderFragment)(content => content.AddContent(8, NotAuthorized)));
                view.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
