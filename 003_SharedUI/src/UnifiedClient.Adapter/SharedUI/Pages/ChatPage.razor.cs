/*
 * Shows the desktop chat screen: a page header with a button that opens the contacts drawer, then
 * a grid whose narrow column holds the chat list and whose wide column holds the open chat. Both
 * panels sit inside a cascading value that hands this page to them. Nothing is rendered on mobile.
 * After the first render, and again whenever the viewport size changes, the page asks JavaScript
 * for the list's top offset and sets both panels' height so they fill the space below it.
 */
using System;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Chat;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[Authorize(Roles = "USER")]
[Layout(typeof(Layouts.DefaultLayout))]
[Route("/chat")]
public class ChatPage : NowComponent, IDisposable
{
	/// <summary>
	/// CSS height shared by both panels. It stays empty until CalculateHeightAsync has run, so the
	/// first render gives the panels no set height.
	/// </summary>
	private string _chatListHeight = string.Empty;

	[Inject]
	private IJSRuntime JS { get; set; } = null!;

	[Inject]
	private IDrawerManager drawerManager { get; set; } = null!;

	[Inject]
	IChatRootViewModel viewModel { get; set; } = null!;

	/// <summary>
	/// Filled by the reference captures in the render tree. Both stay null until the desktop layout
	/// has rendered once.
	/// </summary>
	Chat? _chat;
	Chats? _chats;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// On mobile the page renders nothing at all, because the whole layout is desktop-only.
		if (!LayoutViewModel.IsMobile)
		{
			builder.OpenComponent<PageHeader>(0);
			builder.AddComponentParameter(1, "Title", Strings.Chat);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerBuilder =>
			{
				headerBuilder.OpenComponent<MudButton>(3);
				headerBuilder.AddComponentParameter(4, "id", BuildId("newCollectionBtn"));
				headerBuilder.AddComponentParameter(5, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
				headerBuilder.AddComponentParameter(6, "Variant", Variant.Filled);
				headerBuilder.AddComponentParameter(7, "Color", Color.Primary);
				// The New button does no work itself. Clicking it opens the contacts drawer with
				// both arguments false.
				headerBuilder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => drawerManager.OpenContactsDrawer(false, false)));
				headerBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(buttonBuilder =>
				{
					buttonBuilder.AddContent(10, Strings.New);
				}));
				headerBuilder.CloseComponent();
			}));
			builder.CloseComponent();

			builder.OpenComponent<MudGrid>(11);
			builder.AddAttribute(12, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				gridBuilder.OpenComponent<MudItem>(13);
				// xs 4 and xs 8 split MudGrid's 12 columns one third to two thirds at every width.
				gridBuilder.AddComponentParameter(14, "xs", 4);
				gridBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(listItemBuilder =>
				{
					listItemBuilder.OpenComponent<MudPaper>(16);
					listItemBuilder.AddComponentParameter(17, "id", BuildId("ChatList"));
					listItemBuilder.AddComponentParameter(18, "Class", "rounded-t-lg");
					listItemBuilder.AddComponentParameter(19, "Elevation", 0);
					listItemBuilder.AddComponentParameter(20, "Height", _chatListHeight);
					listItemBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(listPaperBuilder =>
					{
						// Wraps the list in a cascading value named ChatPage, so a descendant
						// declaring a cascading parameter of that name receives this page
						// instance.
						listPaperBuilder.OpenComponent<CascadingValue<ChatPage>>(22);
						listPaperBuilder.AddComponentParameter(23, "Name", "ChatPage");
						listPaperBuilder.AddComponentParameter(24, "Value", this);
						listPaperBuilder.AddComponentParameter(25, "ChildContent", (RenderFragment)(chatsBuilder =>
						{
							chatsBuilder.OpenComponent<Chats>(26);
							chatsBuilder.AddComponentReferenceCapture(27, value => _chats = (Chats)value);
							chatsBuilder.CloseComponent();
						}));
						listPaperBuilder.CloseComponent();
					}));
					listItemBuilder.CloseComponent();
				}));
				gridBuilder.CloseComponent();

				gridBuilder.OpenComponent<MudItem>(29);
				gridBuilder.AddComponentParameter(30, "xs", 8);
				gridBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(chatItemBuilder =>
				{
					chatItemBuilder.OpenComponent<MudPaper>(32);
					chatItemBuilder.AddComponentParameter(33, "Class", "rounded-t-lg");
					chatItemBuilder.AddComponentParameter(34, "id", BuildId("Chat"));
					chatItemBuilder.AddComponentParameter(35, "Elevation", 0);
					chatItemBuilder.AddComponentParameter(36, "Height", _chatListHeight);
					chatItemBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(chatPaperBuilder =>
					{
						chatPaperBuilder.OpenComponent<CascadingValue<ChatPage>>(38);
						chatPaperBuilder.AddComponentParameter(39, "Name", "ChatPage");
						chatPaperBuilder.AddComponentParameter(40, "Value", this);
						chatPaperBuilder.AddComponentParameter(41, "ChildContent", (RenderFragment)(chatBuilder =>
						{
							chatBuilder.OpenComponent<Chat>(42);
							// Chat is told to handle location changes and to hide its close
							// button, since here it is a fixed panel.
							chatBuilder.AddComponentParameter(43, "ShouldHandleOnLocationChanged", true);
							chatBuilder.AddComponentParameter(44, "ShowCloseButton", false);
							chatBuilder.AddComponentReferenceCapture(45, value => _chat = (Chat)value);
							chatBuilder.CloseComponent();
						}));
						chatPaperBuilder.CloseComponent();
					}));
					chatItemBuilder.CloseComponent();
				}));
				gridBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}
	}

	/// <summary>
	/// Asks the JavaScript helper for the top offset of the element with the built id. ChatListTop
	/// makes the same call as CalculateHeightAsync.
	/// </summary>
	public async Task<int> ChatTop()
	{
		return await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("Chat"));
	}

	public async Task<int> ChatListTop()
	{
		return await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("ChatList"));
	}

	protected override void OnInitialized()
	{
		InitializeTracking("pages", new[] { "chatPage" });
		SetBindingContext(viewModel);
		StartProcessingBreakpointChanges();
		// Registers CalculateHeightAsync as the callback for viewport size changes, so the panel
		// height is recalculated when the window is resized.
		StartProcessingViewportSizeChanges(CalculateHeightAsync);
	}

	public void Dispose()
	{
		base.Dispose();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// The height has to be measured after the first render, because the ChatList element is
		// not in the DOM before it. StateHasChanged then re-renders with the new height.
		if (firstRender)
		{
			await CalculateHeightAsync();
			StateHasChanged();
		}
	}

	private async Task CalculateHeightAsync()
	{
		int top = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("ChatList"));
		// Subtracts the list's top offset and a fixed 32px from the viewport height. With top =
		// 120, the string becomes calc(<viewport height> - 120px - 32px), and both panels use it.
		_chatListHeight = $"calc({LayoutViewModel.ViewportHeightStr} - {top}px - {32}px)"; 
	}

	/// <summary>
	/// Hands the chosen option string straight to the view model's IdaOptionsCommand.
	/// </summary>
	private async Task HandleIdaOptionAsync(string option)
	{
		await viewModel.IdaOptionsCommand.ExecuteAsync(option);
	}
}
