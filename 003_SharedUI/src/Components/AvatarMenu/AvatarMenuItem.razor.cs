/*
 * Renders one navigable entry of the avatar menu: a MudMenuItem with the given id, icon, link and
 * label, plus a style block keyed to the same id that colours its icon. Icon and text switch to
 * the primary palette colour when IsOnBasePage reports that the NavigationManager is on Href's
 * page.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.SharedUI.Components.AvatarMenu
{
	public class AvatarMenuItem : NowComponent
	{
		[Inject]
		private NavigationManager navMan { get; set; }

		[Parameter, EditorRequired]
		public string Id { get; set; } = string.Empty;

		[Parameter, EditorRequired]
		public string Icon { get; set; } = string.Empty;

		[Parameter, EditorRequired]
		public string Text { get; set; } = string.Empty;

		[Parameter, EditorRequired]
		public string Href { get; set; } = string.Empty;

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// Id feeds both the style selector and the MudMenuItem id, so the rule reaches only
			// this item's icon.
			__builder.OpenElement(0, "style");
			__builder.AddMarkupContent(1, "\r\n    #");
			__builder.AddContent(2, Id);
			__builder.AddMarkupContent(3, " .mud-list-item-icon {\r\n        color: ");
			__builder.AddContent(4, IconColor);
			__builder.AddMarkupContent(5, ";\r\n    }\r\n");
			__builder.CloseElement();
			__builder.AddMarkupContent(6, "\r\n\r\n");
			__builder.OpenComponent<MudMenuItem>(7);
			__builder.AddComponentParameter(8, "id", Id);
			__builder.AddComponentParameter(9, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Icon));
			__builder.AddComponentParameter(10, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Href));
			__builder.AddAttribute(11, "ChildContent", (RenderFragment)((__builder2) =>
			{
				__builder2.OpenComponent<MudText>(12);
				__builder2.AddComponentParameter(13, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body1));
				__builder2.AddComponentParameter(14, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TextStyle));
				__builder2.AddAttribute(15, "ChildContent", (RenderFragment)((__builder3) =>
				{
					__builder3.AddContent(16, Text);
				}));
				__builder2.CloseComponent();
			}));
			__builder.CloseComponent();
		}

		/// <summary>
		/// Evaluated on each render, and this class does not listen for location changes, so the
		/// highlight updates only when the item re-renders.
		/// </summary>
		private bool IsSelected => navMan.IsOnBasePage(Href);

		private string IconColor => IsSelected ? "var(--mud-palette-primary)" : "var(--mud-palette-dark-lighten)";

		private string TextColor => IsSelected ? "var(--mud-palette-primary)" : "var(--mud-palette-text-default)";

		/// <summary>
		/// When IsSelected is true this yields "color: var(--mud-palette-primary); padding-left:
		/// 4px;"; otherwise it uses the text-default variable.
		/// </summary>
		private string TextStyle => "color: " + TextColor + "; padding-left: 4px;";

		protected override void OnInitialized()
		{
			// Only tracking is set up here; this item has no view model to bind.
			InitializeTracking("avatarMenu", new string[] { "menuItem" });
		}
	}
}
