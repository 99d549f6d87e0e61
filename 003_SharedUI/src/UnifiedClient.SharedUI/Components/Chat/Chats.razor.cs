/*
 * Shows a debounced search box bound to the chat list view model above a scrollable paper hosting
 * `ChatList`. The paper's max height is measured through JS after the first render and whenever
 * the chat list drawer toggles. The component reacts to navigation, layout breakpoint and drawer
 * events, clearing the search term and switching threads as the location changes. Instances with
 * `HandleActivate` set also restore the last chat on activation and close the persistent drawer
 * when leaving the call page. `Dispose` removes the handlers added in `OnInitialized` and on first
 * render.
 */
using Blazor.Extensions.Canvas;
using Microsoft.JSInterop;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Pages;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class Chats : NowComponent, IDisposable
{
   /// <summary>
   /// SVG path markup used as the start adornment icon of the search field.
   /// </summary>
   private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

   [CascadingParameter(Name = "ChatPage")]
   public ChatPage? ChatPage { get; set; }
   [Inject]
   private NavigationManager navMan { get; set; } = null!;
   [Inject]
   private IJSRuntime JS { get; set; } = null!;
   [Inject]
   private IDrawerManager drawerManager { get; set; } = null!;
   [Inject]
   private IChatListViewModel chatListViewModel { get; set; } = null!;

   /// <summary>
   /// Only instances with this set subscribe to `OnActivatedEvent` and track call page transitions,
   /// and `Dispose` checks the same flag to unsubscribe.
   /// </summary>
   [Parameter]
   public bool HandleActivate { get; set; } = false;

   /// <summary>
   /// Holds whether the previous location was the call page, so that `OnLocationChanged` can detect
   /// leaving it.
   /// </summary>
   private bool _isOnCallPage = false;
   /// <summary>
   /// Empty until the first render measures the paper, so no max height applies before then.
   /// </summary>
   private string _chatListHeight = string.Empty;

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudStack>(0);
      builder.AddComponentParameter(1, "Spacing", 3);
      builder.AddAttribute(2, "ChildContent", new RenderFragment(stackBuilder =>
      {
         stackBuilder.OpenComponent<MudTextField<string>>(3);
         stackBuilder.AddComponentParameter(4, "id", BuildId("searchChats"));
         stackBuilder.AddComponentParameter(5, "Class", "mx-2 mt-4");
         stackBuilder.AddComponentParameter(6, "Margin", Margin.Dense);
         stackBuilder.AddComponentParameter(7, "Clearable", true);
         stackBuilder.AddComponentParameter(8, "Placeholder", Resources.Strings.Search);
         stackBuilder.AddComponentParameter(9, "Adornment", Adornment.Start);
         stackBuilder.AddComponentParameter(10, "AdornmentIcon", SearchIcon);
         // `ValueChanged` writes `SearchTerm` on each change, while the search command only runs
         // after input has paused for 500 ms.
         stackBuilder.AddComponentParameter(11, "DebounceInterval", 500d);
         stackBuilder.AddComponentParameter(12, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, () => chatListViewModel.SearchChatsCommand.Execute(null)));
         stackBuilder.AddComponentParameter(13, "Variant", Variant.Outlined);
         stackBuilder.AddComponentParameter(14, "Value", chatListViewModel.SearchTerm);
         stackBuilder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => chatListViewModel.SearchTerm = value));
         stackBuilder.CloseComponent();

         stackBuilder.OpenComponent<MudPaper>(17);
         stackBuilder.AddComponentParameter(18, "id", BuildId("chatsPaper"));
         stackBuilder.AddComponentParameter(19, "Class", "d-flex flex-column overflow-auto flex-grow-1");
         stackBuilder.AddComponentParameter(20, "Elevation", 0);
         stackBuilder.AddComponentParameter(21, "MaxHeight", _chatListHeight);
         stackBuilder.AddAttribute(22, "ChildContent", new RenderFragment(paperBuilder =>
         {
            paperBuilder.OpenComponent<ChatList>(23);
            paperBuilder.CloseComponent();
         }));
         stackBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }

   protected override void OnInitialized()
   {
      InitializeTracking("chat", "chats");

      StartProcessingBreakpointChanges(HandleBreakpintChanged);

      navMan.LocationChanged += OnLocationChanged;

      if (HandleActivate)
      {
         chatListViewModel.OnActivatedEvent += OnActivated;
      }
   }

   public void Dispose()
   {
      if (HandleActivate)
      {
         chatListViewModel.OnActivatedEvent -= OnActivated;
      }

      navMan.LocationChanged -= OnLocationChanged;

      // This handler is added in `OnAfterRenderAsync` on the first render, not in `OnInitialized`.
      drawerManager.OnChatListDrawerOpenChanged -= OnChatListDrawerOpenChanged;

      base.Dispose();
   }

   private async Task<int> ChatsPaperHeightAsync()
   {
      // The integer from the JS function `GetTopOfElementById` is used by `UpdateScrollAreaHeight`
      // as the pixel amount subtracted from the viewport height.
      return await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("chatsPaper"));
   }

   /// <summary>
   /// Opens the active Ida thread when Ida is active, and the most recent thread otherwise.
   /// </summary>
   private void OnActivated(object? sender, EventArgs e)
   {
      if (ShouldRestoreLastChat())
      {
         chatListViewModel.GotoExistingChatCommand.Execute(chatListViewModel.IsIdaActive
            ? chatListViewModel.ActiveIdaChatThreadId
            : chatListViewModel.MostRecentChatThreadId
         );
      }
   }

   /// <summary>
   /// True only when there is a thread to restore and the user is on a chat surface: the chat
   /// drawer is open, the persistent drawer shows chat, or the current page is under /chat.
   /// </summary>
   private bool ShouldRestoreLastChat()
   {
      return ((!string.IsNullOrEmpty(chatListViewModel.MostRecentChatThreadId) || (chatListViewModel.IsIdaActive && !string.IsNullOrEmpty(chatListViewModel.ActiveIdaChatThreadId)))
            // only restore if on a chat related page
            && (drawerManager.ChatDrawerOpen
                  || drawerManager.PersistentDrawerContent == PersistentDrawerContent.Chat
                  || navMan.IsOnBasePage("/chat")));
   }

   /// <summary>
   /// Measuring needs the rendered element, so it happens after the first render. `StateHasChanged`
   /// then applies the new max height.
   /// </summary>
   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      if (firstRender)
      {
         drawerManager.OnChatListDrawerOpenChanged += OnChatListDrawerOpenChanged;

         await UpdateScrollAreaHeight();
         StateHasChanged();
      }
   }

   /// <summary>
   /// On mobile layouts the /chat page is left for "/" without a forced reload, replacing the
   /// current history entry.
   /// </summary>
   private void HandleBreakpintChanged()
   {
      if (LayoutViewModel.IsMobile && navMan.IsOnBasePage("/chat"))
      {
         navMan.NavigateTo("/", false, true);
      }
   }

   /// <summary>
   /// Opening or closing the list drawer shifts the layout, so the paper is measured again. The
   /// search term may also be cleared.
   /// </summary>
   private async Task OnChatListDrawerOpenChanged(object sender, DrawerEventArgs drawerEventArgs)
   {
      await UpdateScrollAreaHeight();
      StateHasChanged();
      CheckToClearSearchTerm();
   }

   private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
   {
      if (HandleActivate)
      {
         bool isOnCallPage = navMan.IsOnBasePage("/call");

         // close the persistent drawer when navigating away from the call page
         if (_isOnCallPage && !isOnCallPage && drawerManager.PersistentDrawerContent != PersistentDrawerContent.None)
         {
            drawerManager.ClosePersistentDrawer();
         }

         _isOnCallPage = isOnCallPage;
      }

      // if navigated to the chat page, ensure we are showing the most recently viewed chat thread
      if (navMan.IsOnBasePage("/chat")
            && !chatListViewModel.IsIdaActive
            && chatListViewModel.ChatThreadId != chatListViewModel.MostRecentChatThreadId
            && !string.IsNullOrEmpty(chatListViewModel.MostRecentChatThreadId))
      {
         // `StateHasChanged` re-renders so the list reflects the thread just selected.
         chatListViewModel.GotoExistingChatCommand.Execute(chatListViewModel.MostRecentChatThreadId);

         StateHasChanged();
      }

      CheckToClearSearchTerm();
   }

   /// <summary>
   /// Outside a `ChatPage` the height is the viewport minus the measured offset and 4px. For
   /// example, an offset of 120 gives "calc(100dvh - 120px - 4px)". Inside a `ChatPage` the app bar
   /// height is also subtracted.
   /// </summary>
   private async Task UpdateScrollAreaHeight()
   {
      int chatsPaperHeight = await ChatsPaperHeightAsync();
      if (ChatPage is null)
      {
         _chatListHeight = $"calc(100dvh - {chatsPaperHeight}px - 4px)";
         return;
      }

      _chatListHeight = $"calc(100dvh - var(--mud-appbar-height) - {chatsPaperHeight}px - 4px)";
   }

   /// <summary>
   /// Clears a non-empty search term only when the user is neither on /chat nor has the chat list
   /// drawer open.
   /// </summary>
   private void CheckToClearSearchTerm()
   {
      if (!navMan.IsOnBasePage("/chat")
            && !drawerManager.ChatListDrawerOpen
            && !string.IsNullOrEmpty(chatListViewModel.SearchTerm))
      {
         chatListViewModel.SearchTerm = string.Empty;
      }
   }
}
