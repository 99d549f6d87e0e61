/*
 * Renders one clickable row of the chat list by building the render tree by hand from the
 * `ChatThread` parameter. The row has three parts: an avatar, a column with the topic and last
 * message, and a badge wrapping the last-activity time. Clicks on the outer stack go to the
 * parent's `OnClick`. The helper properties and methods choose the fallback texts, colors and time
 * format that `BuildRenderTree` reads on each render. `ConditionalTopic`,
 * `ColorConsideringNewMessages`, `GetAvatarColor` and `GetTimeOrDateString` hold no state, so each
 * render reflects the thread's current values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class ChatItem : NowComponent
{
   /// <summary>
   /// SVG path markup passed as the `MudIcon` `Icon` value inside the avatar of group chats.
   /// </summary>
   private const string GroupChatIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 11H7v2h2v-2zm4 0h-2v2h2v-2zm4 0h-2v2h2v-2zm2-7h-1V2h-2v2H8V2H6v2H5c-1.11 0-1.99.9-1.99 2L3 20c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 16H5V9h14v11z\"/>";

   [Parameter, EditorRequired]
   public ChatThreadDM ChatThread { get; set; } = null!;

   [Parameter]
   public EventCallback OnClick { get; set; }

   [Parameter, EditorRequired]
   public string Id { get; set; } = string.Empty;

   /// <summary>
   /// Falls back to the localized `ChatNoUsers` text when `Topic` is null or empty, so the title
   /// line is never blank.
   /// </summary>
   private string ConditionalTopic
   {
      get
      {
         if (!string.IsNullOrEmpty(ChatThread.Topic))
         {
            return ChatThread.Topic;
         }

         return Resources.Strings.ChatNoUsers;
      }
   }

   /// <summary>
   /// The badge and the time text under it both use this color, so they switch together between
   /// Default and Info as `AnyNewMessages` changes.
   /// </summary>
   private Color ColorConsideringNewMessages
   {
      get
      {
         if (!ChatThread.AnyNewMessages)
         {
            return Color.Default;
         }

         return Color.Info;
      }
   }

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudStack>(0);
      builder.AddComponentParameter(1, "id", Id);
      builder.AddComponentParameter(2, "AlignItems", AlignItems.Start);
      builder.AddComponentParameter(3, "Row", true);
      builder.AddComponentParameter(4, "Spacing", 2);
      builder.AddComponentParameter(5, "Style", "width: 100%; padding: 11px 2px 11px 8px; cursor: pointer;");
      // Adapts the parameterless `OnClick` to the `MouseEventArgs` callback that `onclick`
      // expects, so a click anywhere in the row invokes the parent's handler.
      builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
      builder.AddAttribute(7, "ChildContent", new RenderFragment(stackBuilder =>
      {
         // Ida chats show a fixed 56×40 image in place of the avatar, so `GetAvatarColor` only
         // affects non-Ida rows.
         if (ChatThread.IsIdaChat)
         {
            stackBuilder.OpenComponent<MudImage>(8);
            stackBuilder.AddComponentParameter(9, "Src", "_content/Selrodex.UnifiedClient.SharedUI/images/IdaBlueAvatar.svg");
            stackBuilder.AddComponentParameter(10, "Width", 56);
            stackBuilder.AddComponentParameter(11, "Height", 40);
            stackBuilder.CloseComponent();
         }
         else
         {
            stackBuilder.OpenComponent<MudAvatar>(12);
            stackBuilder.AddComponentParameter(13, "id", BuildId("avatar"));
            stackBuilder.AddComponentParameter(14, "Color", GetAvatarColor());
            stackBuilder.AddComponentParameter(15, "Class", "mx-2");
            stackBuilder.AddAttribute(16, "ChildContent", new RenderFragment(avatarBuilder =>
            {
               // Avatar content is chosen in order: group icon, then profile picture, then
               // initials. Each early `return` ends this fragment so only one of them is emitted.
               if (ChatThread.IsGroupChat)
               {
                  avatarBuilder.OpenComponent<MudIcon>(17);
                  avatarBuilder.AddComponentParameter(18, "Icon", GroupChatIcon);
                  avatarBuilder.CloseComponent();
                  return;
               }

               if (!string.IsNullOrEmpty(ChatThread.ProfilePicture))
               {
                  avatarBuilder.OpenComponent<MudImage>(19);
                  avatarBuilder.AddComponentParameter(20, "Src", ChatThread.ProfilePicture);
                  avatarBuilder.CloseComponent();
                  return;
               }

               avatarBuilder.AddContent(21, ChatThread.AvatarInitials);
            }));
            stackBuilder.CloseComponent();
         }

         stackBuilder.OpenComponent<MudStack>(22);
         stackBuilder.AddComponentParameter(23, "Spacing", 0);
         stackBuilder.AddComponentParameter(24, "Class", "flex-grow-1 text-truncate");
         stackBuilder.AddAttribute(25, "ChildContent", new RenderFragment(textBuilder =>
         {
            textBuilder.OpenComponent<MudText>(26);
            textBuilder.AddComponentParameter(27, "id", BuildId("topic"));
            textBuilder.AddComponentParameter(28, "Class", "text-truncate");
            textBuilder.AddComponentParameter(29, "Typo", Typo.subtitle2);
            textBuilder.AddAttribute(30, "ChildContent", new RenderFragment(topicBuilder =>
            {
               topicBuilder.AddContent(31, ConditionalTopic);
            }));
            textBuilder.CloseComponent();

            // When there is a last message, it is shown and the `return` skips the italic
            // `ChatNoMessages` placeholder below. A null or empty message shows only the
            // placeholder.
            if (!string.IsNullOrEmpty(ChatThread.LastMessage))
            {
               textBuilder.OpenComponent<MudText>(32);
               textBuilder.AddComponentParameter(33, "Class", "text-truncate");
               textBuilder.AddComponentParameter(34, "Typo", Typo.body2);
               textBuilder.AddAttribute(35, "ChildContent", new RenderFragment(messageBuilder =>
               {
                  messageBuilder.AddContent(36, ChatThread.LastMessage);
               }));
               textBuilder.CloseComponent();
               return;
            }

            textBuilder.OpenComponent<MudText>(37);
            textBuilder.AddComponentParameter(38, "Typo", Typo.body2);
            textBuilder.AddComponentParameter(39, "Style", "font-style:italic;");
            textBuilder.AddAttribute(40, "ChildContent", new RenderFragment(messageBuilder =>
            {
               messageBuilder.AddContent(41, Resources.Strings.ChatNoMessages);
            }));
            textBuilder.CloseComponent();
         }));
         stackBuilder.CloseComponent();

         // The badge is always in the tree and wraps the time text. `Visible` hides only its count
         // bubble when there are no new messages, so the time stays shown either way.
         stackBuilder.OpenComponent<MudBadge>(43);
         stackBuilder.AddComponentParameter(44, "Color", ColorConsideringNewMessages);
         stackBuilder.AddComponentParameter(45, "Content", ChatThread.NewMessageCount.ToString());
         stackBuilder.AddComponentParameter(46, "Origin", Origin.BottomCenter);
         stackBuilder.AddComponentParameter(47, "Style", "height: 26px;");
         stackBuilder.AddComponentParameter(48, "Visible", ChatThread.AnyNewMessages);
         stackBuilder.AddAttribute(49, "ChildContent", new RenderFragment(badgeBuilder =>
         {
            badgeBuilder.OpenComponent<MudText>(50);
            badgeBuilder.AddComponentParameter(51, "Color", ColorConsideringNewMessages);
            badgeBuilder.AddComponentParameter(52, "Align", Align.Center);
            badgeBuilder.AddComponentParameter(53, "Class", "mr-2");
            badgeBuilder.AddComponentParameter(54, "Style", "white-space: nowrap;");
            badgeBuilder.AddComponentParameter(55, "Typo", Typo.body2);
            badgeBuilder.AddAttribute(56, "ChildContent", new RenderFragment(timeBuilder =>
            {
               timeBuilder.AddContent(57, GetTimeOrDateString());
            }));
            badgeBuilder.CloseComponent();
         }));
         stackBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }

   protected override void OnInitialized()
   {
      InitializeTracking("chat", "item");
   }

   /// <summary>
   /// Returns Primary for Ida or group chats and Default for one-to-one chats. Because Ida rows
   /// render an image rather than an avatar, Primary only shows in practice on group chats.
   /// </summary>
   private Color GetAvatarColor()
   {
      if (!ChatThread.IsIdaChat && !ChatThread.IsGroupChat)
      {
         return Color.Default;
      }

      return Color.Primary;
   }

   /// <summary>
   /// Returns an empty string when there is no last activity or it equals
   /// `DateTimeOffset.MinValue`. Otherwise it compares the local calendar day with today: an
   /// earlier day gives a "MM-dd" month-day string, and today gives the culture's short time ("t").
   /// For example, activity late yesterday shows month-day, and activity this morning shows a time
   /// such as 9:05 AM.
   /// </summary>
   private string GetTimeOrDateString()
   {
      string formattedString = string.Empty;
      DateTimeOffset nowDateTime = DateTimeOffset.Now;

      if (ChatThread.LastActivityUtc.HasValue
         && ChatThread.LastActivityUtc.HasValue
         && ChatThread.LastActivityUtc.Value != DateTimeOffset.MinValue)
      {
         DateTimeOffset localTimeDateTime = ChatThread.LastActivityUtc.Value.ToLocalTime();
         if (localTimeDateTime.Date < nowDateTime.Date)
         {
            formattedString = ChatThread.LastActivityUtc.Value.ToLocalTime().ToString("MM-dd");
         }
         else
         {
            formattedString = ChatThread.LastActivityUtc.Value.ToLocalTime().ToString("t");
         }
      }

      return formattedString;
   }
}
