/*
 * Picks between the Authorized and NotAuthorized fragments using the bound view model's
 * IsAuthorized flag, and renders nothing while AuthenticationViewModel is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
	public class AuthenticationView : NowComponent, IDisposable
	{
		[Parameter, EditorRequired]
		public IAuthenticationViewModel AuthenticationViewModel { get; set; }

		[Parameter]
		public RenderFragment? Authorized { get; set; }

		[Parameter]
		public RenderFragment? NotAuthorized { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			if (AuthenticationViewModel != null)
			{
				if (AuthenticationViewModel.IsAuthorized)
				{
					// The two branches use different sequence numbers, so the renderer treats a
					// change of IsAuthorized as swapping one fragment for the other.
					__builder.AddContent(0, Authorized);
				}
				else
				{
					__builder.AddContent(1, NotAuthorized);
				}
			}
		}

		protected override void OnInitialized()
		{
			InitializeTracking("auth", new string[] { "view" });
			// OnInitialized runs after parameters are first assigned, so the view model passed in
			// is available here.
			SetBindingContext(AuthenticationViewModel);
		}

		public void Dispose()
		{
			base.Dispose();
		}
	}
}
