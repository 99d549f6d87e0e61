/*
 * Lists the view model's chat threads through a `Collection`, emitting a divider and a `ChatItem`
 * for each thread that has something to show, plus a closing divider after the last entry.
 * Clicking an item runs the view model's go-to-chat command. When the list is not inside a
 * `ChatPage`, it then opens the chat drawer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;

using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Pages;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class ChatList : NowComponent, IDisposable
{
   [CascadingParameter(Name = "ChatPage")]
   public ChatPage? ChatPage { get; set; }

   [Inject]
   private IDrawerManager drawerManager { get; set; } = null!;

   [Inject]
   private IChatListViewModel chatListViewModel { get; set; } = null!;

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Collection<ChatThreadDM>>(0);
      builder.AddComponentParameter(1, "Items", chatListViewModel.ChatThreadList);
      builder.AddComponentParameter(2, "Spacing", 0);
      builder.AddAttribute(3, "ItemTemplate", new RenderFragment<ChatThreadDM>(chatThread => itemBuilder =>
      {
         // A thread is shown only if it has a last message, or if its non-empty `GroupId` equals
         // the active call's meeting id. Other threads render nothing.
         if (!string.IsNullOrEmpty(chatThread.LastMessage)
               || (!string.IsNullOrEmpty(chatThread.GroupId) && chatThread.GroupId == chatListViewModel.ActiveCallMeetingId))
         {
            itemBuilder.OpenComponent<MudDivider>(4);
            itemBuilder.AddComponentParameter(5, "DividerType", DividerType.Middle);
            itemBuilder.AddComponentParameter(6, "Class", "mx-1");
            itemBuilder.CloseComponent();

            itemBuilder.OpenComponent<ChatItem>(8);
            itemBuilder.AddComponentParameter(9, "Id", BuildId(chatThread.ThreadId));
            itemBuilder.AddComponentParameter(10, "ChatThread", chatThread);
            itemBuilder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, () => StartChatWithThreadIdAsync(chatThread.ThreadId)));
            itemBuilder.CloseComponent();
         }

         // Adds the closing divider after the last list entry even if that entry was hidden above.
         // `IndexOf` scans the list for each item and matches the first equal element.
         if (chatListViewModel.ChatThreadList.IndexOf(chatThread) == chatListViewModel.ChatThreadList.Count - 1)
         {
            itemBuilder.OpenComponent<MudDivider>(12);
            itemBuilder.AddComponentParameter(13, "DividerType", DividerType.Middle);
            itemBuilder.AddComponentParameter(14, "Class", "mx-1");
            itemBuilder.CloseComponent();
         }
      }));
      builder.CloseComponent();
   }

   protected override void OnInitialized()
   {
      InitializeTracking("chat", "item");
      SetBindingContext(chatListViewModel);
   }

   public void Dispose()
   {
      base.Dispose();
   }

   /// <summary>
   /// Runs the go-to-chat command for the thread, and stops if the command left `StartChatThreadId`
   /// empty. With no cascading `ChatPage`, the list sits outside the chat page, so the drawer is
   /// opened for that thread.
   /// </summary>
   private async Task StartChatWithThreadIdAsync(string chatThreadId)
   {
      await chatListViewModel.GotoExistingChatCommand.ExecuteAsync(chatThreadId);

      if (string.IsNullOrEmpty(chatListViewModel.StartChatThreadId))
      {
         return;
      }

      // opening a chat from the chat list when the chat page is not visible.
      // opens the chat drawer to make it easier for the user.
      if (ChatPage is null)
      {
         drawerManager.OpenChatDrawer(chatThreadId);
      }
   }
}
