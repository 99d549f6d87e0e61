/*
 * Builds the avatar drop-down menu from the injected avatar view model. It shows optional Apps and
 * Integrations and User Settings links, an About link, a user manual entry gated by authorization
 * policies, a logout item and a closing row with the avatar and user name. Visibility flags, the
 * name and the logout command state are read from the view model each time the tree is built, so
 * they change only on a re-render. Plain links go through AvatarMenuItem, while entries that run
 * actions use MudMenuItem directly with click callbacks.
 */
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Components.UserManual;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Components.AvatarMenu
{
	public class AvatarMenuContent : NowComponent, IDisposable
	{
		/// <summary>
		/// Opens the user manual file directly for users who pass the UserManual policy but not
		/// DocumentViewer.
		/// </summary>
		[Inject]
		private IAssetsService assetsService { get; set; }

		/// <summary>
		/// Supplies the menu flags, the user's name and the logout command, and is handed to
		/// SetBindingContext in OnInitialized.
		/// </summary>
		[Inject]
		private IAvatarMenuViewModel viewModel { get; set; }

		/// <summary>
		/// Passed to UserManualDialog.Show when the user may read the manual in a dialog.
		/// </summary>
		[Inject]
		private IDialogService dialogService { get; set; }

		/// <summary>
		/// Sequence numbers are fixed per call site and increase through the method, including
		/// inside nested fragments, so the renderer can match elements between renders even when
		/// conditional items appear or disappear.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// Emits a style rule that colours icons with the dark-lighten palette variable; the
			// selector comes from the same BuildId("logoutBtn") call that sets the logout
			// MudMenuItem's id, so it targets that item's .mud-list-item-icon.
			__builder.OpenElement(0, "style");
			__builder.AddMarkupContent(1, "\r\n    #");
			__builder.AddContent(2, BuildId("logoutBtn"));
			__builder.AddMarkupContent(3, " .mud-list-item-icon{\r\n        color: ");
			__builder.AddContent(4, "var(--mud-palette-dark-lighten)");
			__builder.AddMarkupContent(5, ";\r\n    }\r\n");
			__builder.CloseElement();
			// Read at render time; when false, the Apps and Integrations link is left out entirely
			// rather than disabled.
			if (viewModel.ShowAppsAndIntegrationsMenu)
			{
				__builder.OpenComponent<AvatarMenuItem>(6);
				__builder.AddComponentParameter(7, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(BuildId("appsIntegrationBtn")));
				__builder.AddComponentParameter(8, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 8h4V4H4v4zm6 12h4v-4h-4v4zm-6 0h4v-4H4v4zm0-6h4v-4H4v4zm6 0h4v-4h-4v4zm6-10v4h4V4h-4zm-6 4h4V4h-4v4zm6 6h4v-4h-4v4zm0 6h4v-4h-4v4z\"/>"));
				__builder.AddComponentParameter(9, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("/apps"));
				__builder.AddComponentParameter(10, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Selrodex.UnifiedClient.Resources.Strings.AppsAndIntegrations));
				__builder.CloseComponent();
			}
			// About has no condition and is the only AvatarMenuItem rendered unconditionally.
			__builder.OpenComponent<AvatarMenuItem>(11);
			__builder.AddComponentParameter(12, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(BuildId("aboutBtn")));
			__builder.AddComponentParameter(13, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>"));
			__builder.AddComponentParameter(14, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("/about"));
			__builder.AddComponentParameter(15, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Selrodex.UnifiedClient.Resources.Strings.About));
			__builder.CloseComponent();
			__builder.AddMarkupContent(16, "\r\n\r\n");
			// The outer AuthorizeView supplies only an Authorized fragment, so users failing the
			// UserManual policy get no manual entry at all; those who pass are then split by the
			// DocumentViewer policy.
			__builder.OpenComponent<AuthorizeView>(17);
			__builder.AddComponentParameter(18, "Policy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("UserManual"));
			__builder.AddAttribute(19, "Authorized", (RenderFragment<AuthenticationState>)((AuthenticationState UserManualFF) => new RenderFragment((RenderTreeBuilder __builder2) =>
			{
				__builder2.OpenComponent<AuthorizeView>(20);
				__builder2.AddComponentParameter(21, "Policy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("DocumentViewer"));
				// Users allowed by DocumentViewer open the manual through UserManualDialog.Show
				// and the injected dialog service.
				__builder2.AddAttribute(22, "Authorized", (RenderFragment<AuthenticationState>)((AuthenticationState DocumentViewerFF) => new RenderFragment((RenderTreeBuilder __builder3) =>
				{
					__builder3.OpenComponent<MudMenuItem>(23);
					// Both policy branches give the entry the same BuildId("manualBtn") id, so the
					// element id does not depend on which branch rendered.
					__builder3.AddComponentParameter(24, "id", BuildId("manualBtn"));
					// The Replace rewrites one number, so the resulting path string equals the
					// icon in the NotAuthorized branch and both branches show the same icon.
					__builder3.AddComponentParameter(25, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M12.96 9.12h5.28l-5.28-5.28v5.28zM6.24 2.4h7.68l5.76 5.76v11.52c0 1.060-0.86 1.92-1.92 1.92v0h-11.52c-1.066 0-1.92-0.864-1.92-1.920v-15.36c0-1.066 0.854-1.92 1.92-1.92zM14.88 17.76v-1.92h-8.64v1.92h8.64zM17.76 13.92v-1.92h-11.52v1.92h11.52z\"/>".Replace("1.920v", "1.92v")));
					__builder3.AddComponentParameter(26, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() =>
					{
						UserManualDialog.Show(dialogService);
					}))));
					__builder3.AddAttribute(27, "ChildContent", (RenderFragment)((__builder4) =>
					{
						__builder4.OpenComponent<MudText>(28);
						__builder4.AddComponentParameter(29, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body1));
						__builder4.AddComponentParameter(30, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TextStyle));
						__builder4.AddAttribute(31, "ChildContent", (RenderFragment)((__builder5) =>
						{
							__builder5.AddContent(32, Selrodex.UnifiedClient.Resources.Strings.UserManual);
						}));
						__builder4.CloseComponent();
					}));
					__builder3.CloseComponent();
				})));
				// Users who pass UserManual but not DocumentViewer get the manual through the
				// assets service instead; the handler awaits OpenFileAsync on
				// UserManualDialog.ManualUrl, so the callback completes only after that call
				// finishes.
				__builder2.AddAttribute(33, "NotAuthorized", (RenderFragment<AuthenticationState>)((AuthenticationState DocumentViewerFF) => new RenderFragment((RenderTreeBuilder __builder3) =>
				{
					__builder3.OpenComponent<MudMenuItem>(34);
					__builder3.AddComponentParameter(35, "id", BuildId("manualBtn"));
					__builder3.AddComponentParameter(36, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M12.96 9.12h5.28l-5.28-5.28v5.28zM6.24 2.4h7.68l5.76 5.76v11.52c0 1.060-0.86 1.92-1.92 1.92v0h-11.52c-1.066 0-1.92-0.864-1.92-1.92v-15.36c0-1.066 0.854-1.92 1.92-1.92zM14.88 17.76v-1.92h-8.64v1.92h8.64zM17.76 13.92v-1.92h-11.52v1.92h11.52z\"/>"));
					__builder3.AddComponentParameter(37, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(async () =>
					{
						await assetsService.OpenFileAsync(UserManualDialog.ManualUrl);
					}))));
					__builder3.AddAttribute(38, "ChildContent", (RenderFragment)((__builder4) =>
					{
						__builder4.OpenComponent<MudText>(39);
						__builder4.AddComponentParameter(40, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body1));
						__builder4.AddComponentParameter(41, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TextStyle));
						__builder4.AddAttribute(42, "ChildContent", (RenderFragment)((__builder5) =>
						{
							__builder5.AddContent(43, Selrodex.UnifiedClient.Resources.Strings.UserManual);
						}));
						__builder4.CloseComponent();
					}));
					__builder3.CloseComponent();
				})));
				__builder2.CloseComponent();
			})));
			__builder.CloseComponent();
			// Same pattern as the apps link: when the flag is false, the settings item is omitted,
			// not disabled.
			if (viewModel.ShowUserSettingsMenu)
			{
				__builder.OpenComponent<AvatarMenuItem>(44);
				__builder.AddComponentParameter(45, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(BuildId("userSettingsBtn")));
				__builder.AddComponentParameter(46, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><circle cx=\"10\" cy=\"8\" r=\"4\"/><path d=\"M10.67,13.02C10.45,13.01,10.23,13,10,13c-2.42,0-4.68,0.67-6.61,1.82C2.51,15.34,2,16.32,2,17.35V20h9.26 C10.47,18.87,10,17.49,10,16C10,14.93,10.25,13.93,10.67,13.02z\"/><path d=\"M20.75,16c0-0.22-0.03-0.42-0.06-0.63l1.14-1.01l-1-1.73l-1.45,0.49c-0.32-0.27-0.68-0.48-1.08-0.63L18,11h-2l-0.3,1.49 c-0.4,0.15-0.76,0.36-1.08,0.63l-1.45-0.49l-1,1.73l1.14,1.01c-0.03,0.21-0.06,0.41-0.06,0.63s0.03,0.42,0.06,0.63l-1.14,1.01 l1,1.73l1.45-0.49c0.32,0.27,0.68,0.48,1.08,0.63L16,21h2l0.3-1.49c0.4-0.15,0.76-0.36,1.08-0.63l1.45,0.49l1-1.73l-1.14-1.01 C20.72,16.42,20.75,16.22,20.75,16z M17,18c-1.1,0-2-0.9-2-2s0.9-2,2-2s2,0.9,2,2S18.1,18,17,18z\"/></g></g>"));
				__builder.AddComponentParameter(47, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("/usersettings"));
				__builder.AddComponentParameter(48, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Selrodex.UnifiedClient.Resources.Strings.UserSettings));
				__builder.CloseComponent();
			}
			// Logout runs a command instead of following a link, so it is built directly as a
			// MudMenuItem instead of through AvatarMenuItem, which only navigates via Href.
			__builder.OpenComponent<MudMenuItem>(49);
			__builder.AddComponentParameter(50, "id", BuildId("logoutBtn"));
			__builder.AddComponentParameter(51, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h8v-2H4V5z\"/>"));
			// The click passes null as the command parameter, matching the null given to
			// CanExecute for the Disabled state.
			__builder.AddComponentParameter(52, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(async () =>
			{
				await viewModel.LogoutCommand.ExecuteAsync((object)null);
			}))));
			// Disabled is computed from CanExecute(null) only when the tree is built; a later
			// change in the command's state shows only after the component renders again.
			__builder.AddComponentParameter(53, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!((System.Windows.Input.ICommand)viewModel.LogoutCommand).CanExecute((object)null)));
			__builder.AddAttribute(54, "ChildContent", (RenderFragment)((__builder2) =>
			{
				__builder2.OpenComponent<MudText>(55);
				__builder2.AddComponentParameter(56, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body1));
				__builder2.AddComponentParameter(57, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TextStyle));
				__builder2.AddAttribute(58, "ChildContent", (RenderFragment)((__builder3) =>
				{
					__builder3.AddContent(59, Selrodex.UnifiedClient.Resources.Strings.Logout);
				}));
				__builder2.CloseComponent();
			}));
			__builder.CloseComponent();
			__builder.AddMarkupContent(60, "\r\n");
			// The last item holds one row with the avatar, the user name and an expand icon; no
			// OnClick or Href is set on it here, so it only displays the signed-in user.
			__builder.OpenComponent<MudMenuItem>(61);
			__builder.AddComponentParameter(62, "Class", "px-2 pb-1");
			__builder.AddAttribute(63, "ChildContent", (RenderFragment)((__builder2) =>
			{
				__builder2.OpenComponent<MudStack>(64);
				__builder2.AddComponentParameter(65, "Row", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
				__builder2.AddComponentParameter(66, "AlignItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AlignItems?>(MudBlazor.AlignItems.Center));
				__builder2.AddComponentParameter(67, "Style", "width: 100%;");
				__builder2.AddComponentParameter(68, "Class", "my-0");
				__builder2.AddAttribute(69, "ChildContent", (RenderFragment)((__builder3) =>
				{
					// ProfileAvatar injects the avatar view model itself, so only the element id
					// is passed in.
					__builder3.OpenComponent<ProfileAvatar>(70);
					__builder3.AddComponentParameter(71, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(BuildId("initials")));
					__builder3.CloseComponent();
					__builder3.AddMarkupContent(72, "\r\n        ");
					__builder3.OpenComponent<MudText>(73);
					// text-truncate with flex-grow-1 lets the name fill the space between avatar
					// and icon and cuts off long names instead of wrapping them.
					__builder3.AddComponentParameter(74, "Class", "text-truncate flex-grow-1");
					__builder3.AddComponentParameter(75, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(NameTextStyle));
					__builder3.AddComponentParameter(76, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
					__builder3.AddAttribute(77, "ChildContent", (RenderFragment)((__builder4) =>
					{
						// ProfileAvatar reads Name from its own injected view model when it falls
						// back to initials.
						__builder4.AddContent(78, viewModel.Name);
					}));
					__builder3.CloseComponent();
					__builder3.AddMarkupContent(79, "\r\n        ");
					__builder3.OpenComponent<MudIcon>(80);
					__builder3.AddComponentParameter(81, "id", BuildId("expandMore"));
					__builder3.AddComponentParameter(82, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>"));
					__builder3.CloseComponent();
				}));
				__builder2.CloseComponent();
			}));
			__builder.CloseComponent();
		}

		/// <summary>
		/// Shared by the manual and logout labels; the left padding spaces the label away from the
		/// menu icon.
		/// </summary>
		private string TextStyle
		{
			get
			{
				return "color: var(--mud-palette-text-default); padding-left: 4px;";
			}
		}

		/// <summary>
		/// Same colour as TextStyle but without the padding, used for the name in the closing row.
		/// </summary>
		private string NameTextStyle => "color: var(--mud-palette-text-default);";

		protected override void OnInitialized()
		{
			// Runs after injection, so viewModel is already set when it is handed to
			// SetBindingContext.
			InitializeTracking("avatarMenu", new string[] { "content" });
			SetBindingContext(viewModel);
		}

		/// <summary>
		/// Blazor calls Dispose when the component leaves the tree because the class implements
		/// IDisposable; this forwards to the base component.
		/// </summary>
		public void Dispose()
		{
			base.Dispose();
		}
	}
}
