/*
 * Shows the user's avatar in a MudAvatar with the given id. It uses the view model's
 * ProfilePicture as an image when that value is non-empty, and otherwise shows initials derived
 * from the view model's Name by StringUtility.Initials. OnInitialized binds the injected view
 * model once injection has happened.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AvatarMenu
{
	public class ProfileAvatar : NowComponent, IDisposable
	{
		[Inject]
		private IAvatarMenuViewModel viewModel { get; set; }

		/// <summary>
		/// Passed straight through as the MudAvatar id; it is empty by default.
		/// </summary>
		[Parameter]
		public string Id { get; set; } = string.Empty;

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenComponent<MudAvatar>(0);
			__builder.AddComponentParameter(1, "id", Id);
			__builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
			{
				// IsNullOrEmpty makes both null and empty picture values fall back to initials.
				if (!string.IsNullOrEmpty(viewModel.ProfilePicture))
				{
					__builder2.OpenComponent<MudImage>(3);
					__builder2.AddComponentParameter(4, "Src", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(viewModel.ProfilePicture));
					// The alt text comes from the ProfilePicture resource string, not from the
					// user's name.
					__builder2.AddComponentParameter(5, "Alt", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Selrodex.UnifiedClient.Resources.Strings.ProfilePicture));
					__builder2.CloseComponent();
				}
				else
				{
					__builder2.AddContent(6, StringUtility.Initials(viewModel.Name));
				}
			}));
			__builder.CloseComponent();
		}

		protected override void OnInitialized()
		{
			InitializeTracking("avatarMenu", new string[] { "avatar" });
			SetBindingContext(viewModel);
		}

		public void Dispose()
		{
			base.Dispose();
		}
	}
}
