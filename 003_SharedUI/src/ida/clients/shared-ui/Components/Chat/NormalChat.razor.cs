/*
 * Renders a chat panel from an injected chat view model. The header shows participant avatars, the
 * topic, audio and video call buttons and an add-participants button, the middle shows the message
 * thread, and the footer holds a send box and an Ida suggestions button. Button clicks go either
 * to the view model's commands or to the drawer manager. Navigation and drawer-close events, each
 * switched on by its own boolean parameter, run the view model's inactivate-chat command. The
 * navigation handler is attached in OnInitialized and the drawer handlers after the first render,
 * and Dispose detaches all of them.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Resources;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Generic;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat
{
    public class NormalChat : ChatComponentBase, IDisposable
    {
        /// <summary>
        /// These constants hold inner SVG markup rather than icon names, and the markup is handed
        /// straight to the Icon or CloseIcon parameter of the header buttons.
        /// </summary>
        private const string CloseIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
        private const string CallIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6.62 10.79c1.44 2.83 3.76 5.14 6.59 6.59l2.2-2.2c.27-.27.67-.36 1.02-.24 1.12.37 2.33.57 3.57.57.55 0 1 .45 1 1V20c0 .55-.45 1-1 1-9.39 0-17-7.61-17-17 0-.55.45-1 1-1h3.5c.55 0 1 .45 1 1 0 1.25.2 2.45.57 3.57.11.35.03.74-.25 1.02l-2.2 2.2z\"/>";
        private const string VideoIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";
        private const string AddParticipantsIconSvg = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><polygon points=\"22,9 22,7 20,7 20,9 18,9 18,11 20,11 20,13 22,13 22,11 24,11 24,9\"/><path d=\"M8,12c2.21,0,4-1.79,4-4s-1.79-4-4-4S4,5.79,4,8S5.79,12,8,12z\"/><path d=\"M8,13c-2.67,0-8,1.34-8,4v3h16v-3C16,14.34,10.67,13,8,13z\"/><path d=\"M12.51,4.05C13.43,5.11,14,6.49,14,8s-0.57,2.89-1.49,3.95C14.47,11.7,16,10.04,16,8S14.47,4.3,12.51,4.05z\"/><path d=\"M16.53,13.83C17.42,14.66,18,15.7,18,17v3h2v-3C20,15.55,18.41,14.49,16.53,13.83z\"/></g></g>";
        /// <summary>
        /// This is a static web asset path under _content/ for the image inside the Ida suggestions
        /// button in the footer.
        /// </summary>
        private const string IdaAvatarImage = "_content/Selrodex.UnifiedClient.SharedUI/images/IdaBlueAvatar.svg";

        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager navMan { get; set; } = default!;
        [Inject] private IDrawerManager drawerManager { get; set; } = default!;
        /// <summary>
        /// Every displayed value and every action command is read from this view model each time
        /// the tree is built, so a value changed on it appears only after a re-render.
        /// </summary>
        [Inject] IChatViewModel chatViewModel { get; set; } = default!;

 
        /// <summary>
        /// The close button appears only when this is true and OnCloseButtonClicked is also set. If
        /// either condition fails, the button is left out and the header icons get the ml-2 margin
        /// instead.
        /// </summary>
        [Parameter]
        public bool ShowCloseButton { get; set; } = default!;

        [Parameter]
        public Action OnCloseButtonClicked { get; set; } = default!;
        
        /// <summary>
        /// When true, navigating to a location for which IsOnBasePage("/chat") is false runs the
        /// inactivate-chat command.
        /// </summary>
        [Parameter]
        public bool ShouldHandleOnLocationChanged { get; set; } = false;

        /// <summary>
        /// When true, a close of the chat drawer runs the inactivate-chat command, while an open of
        /// it is ignored.
        /// </summary>
        [Parameter]
        public bool ShouldHandleOnChatDrawerOpenChanged { get; set; } = false;

        /// <summary>
        /// When true, a close of the persistent drawer runs the inactivate-chat command, while an
        /// open of it is ignored.
        /// </summary>
        [Parameter]
        public bool ShouldHandleOnPersistentDrawerOpenChanged { get; set; } = false;

        private string IconMarginClass => ShowCloseButton && OnCloseButtonClicked != null ? "" : "ml-2"; // add left margin to header's icons when the close btn is not rendered

        /// <summary>
        /// Sequence numbers are fixed literals and are unique across this method and the nested
        /// fragment builders. The header stack uses 0–6 and its content 7–54, the thread uses
        /// 55–63, and the footer uses 64–68 and its content 69–83. Blazor's diffing matches frames
        /// by these numbers, so any new frame needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "id", BuildId("ChatHeader"));
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Spacing", 0);
            builder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(5, "Class", "my-2 mr-1");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildHeaderContent);
            builder.CloseComponent();
            builder.AddMarkupContent(55, "\r\n\r\n");

            builder.OpenComponent<MessageThread>(56);
            builder.AddComponentParameter(57, "ChatMessages", chatViewModel.ChatMessages);
            builder.AddComponentParameter(58, "ChatParticipantsCount", chatViewModel.ChatParticipants.Count);
            builder.AddComponentParameter(59, "LocalUserId", chatViewModel.AcsUserId);
            // When the thread asks for an earlier page of messages, the request is routed to
            // HandleGetPreviousPageAsync.
            builder.AddComponentParameter(60, "GetPreviousPageCallback", EventCallback.Factory.Create<ChatPreviousPageRequest>(this, HandleGetPreviousPageAsync));
            builder.AddComponentParameter(61, "MorePages", chatViewModel.MorePages);
            // The captured instance is stored in MessageThread once the component exists, so that
            // reference is not set before the first render.
            builder.AddComponentReferenceCapture(62, reference => MessageThread = (MessageThread)reference);
            builder.CloseComponent();
            builder.AddMarkupContent(63, "\r\n\r\n");

            builder.OpenComponent<MudStack>(64);
            builder.AddComponentParameter(65, "Row", true);
            builder.AddComponentParameter(66, "Spacing", 0);
            builder.AddComponentParameter(67, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddAttribute(68, "ChildContent", (RenderFragment)BuildFooterContent);
            builder.CloseComponent();
        }

        private void BuildHeaderContent(RenderTreeBuilder builder)
        {
            // Both conditions are checked so that the close callback is never invoked while it is
            // null. The bool passed to TriggerDismissComponent is ignored, and the click simply
            // calls OnCloseButtonClicked.
            if (ShowCloseButton && OnCloseButtonClicked != null)
            {
                builder.OpenComponent<BackButton>(7);
                builder.AddComponentParameter(8, "DismissComponent", true);
                builder.AddComponentParameter(9, "CloseIcon", CloseIconSvg);
                builder.AddComponentParameter(10, "TriggerDismissComponent", EventCallback.Factory.Create<bool>(this, () => OnCloseButtonClicked.Invoke()));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudAvatarGroup>(11);
            // Max is set to 1, so at most one participant avatar is drawn and the group component
            // summarizes the rest.
            builder.AddComponentParameter(12, "Max", 1);
            builder.AddComponentParameter(13, "MaxSize", Size.Small);
            builder.AddComponentParameter(14, "Spacing", 2);
            builder.AddComponentParameter(15, "Class", IconMarginClass);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildParticipantAvatars);
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\r\n    ");

            builder.OpenComponent<MudText>(25);
            builder.AddComponentParameter(26, "Class", "overflow-hidden");
            builder.AddComponentParameter(27, "id", BuildId("topic"));
            // The text is given a 140vw width with nowrap and ellipsis, and the overflow-hidden
            // class clips it, so a long topic is cut to one line instead of wrapping.
            builder.AddComponentParameter(28, "Style", "width: 140vw; white-space: nowrap; text-overflow: ellipsis;");
            builder.AddComponentParameter(29, "Typo", Typo.subtitle2);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(topic => topic.AddContent(31, chatViewModel.ChatTopic)));
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\r\n    ");

            builder.OpenComponent<MudSpacer>(33);
            builder.CloseComponent();

            // While a call is active, both call buttons are left out of the tree entirely rather
            // than shown as disabled.
            if (!chatViewModel.IsCallActive)
            {
                builder.OpenComponent<MudIconButton>(34);
                // A click goes to StartCallAsync with false for an audio-only call, and the video
                // button below passes true.
                builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCallAsync(false)));
                // CanExecute is checked with the same flag that the click passes, and only at
                // render time, so the enabled state refreshes only when the component re-renders.
                builder.AddComponentParameter(36, "Disabled", !chatViewModel.StartCallCommand.CanExecute(false));
                builder.AddComponentParameter(37, "id", BuildId("callBtn"));
                builder.AddComponentParameter(38, "Icon", CallIconSvg);
                builder.AddComponentParameter(39, "Size", Size.Medium);
                builder.CloseComponent();
                builder.AddMarkupContent(40, "\r\n        ");

                builder.OpenComponent<MudIconButton>(41);
                builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCallAsync(true)));
                builder.AddComponentParameter(43, "Disabled", !chatViewModel.StartCallCommand.CanExecute(true));
                builder.AddComponentParameter(44, "id", BuildId("videoBtn"));
                builder.AddComponentParameter(45, "Icon", VideoIconSvg);
                builder.AddComponentParameter(46, "Size", Size.Medium);
                builder.CloseComponent();
            }

            // The add-participants button is rendered only for users in the USER role. There is no
            // NotAuthorized content, so other users see nothing in its place.
            builder.OpenComponent<AuthorizeView>(47);
            builder.AddComponentParameter(48, "Roles", "USER");
            builder.AddAttribute(49, "ChildContent", (RenderFragment<AuthenticationState>)(context => addButton =>
            {
                addButton.OpenComponent<MudIconButton>(50);
                addButton.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => drawerManager.OpenAddContactsToChatDrawer()));
                addButton.AddComponentParameter(52, "id", BuildId("addParticipantsBtn"));
                addButton.AddComponentParameter(53, "Icon", AddParticipantsIconSvg);
                addButton.AddComponentParameter(54, "Size", Size.Medium);
                addButton.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildParticipantAvatars(RenderTreeBuilder builder)
        {
            // The local user is skipped by matching AcsUserId. For example, with three
            // participants of whom one is the local user, two avatars are built, and Max=1 then
            // limits how many are displayed.
            foreach (var participant in chatViewModel.ChatParticipants)
            {
                if (string.Equals(chatViewModel.AcsUserId, participant.AcsUserId))
                {
                    continue;
                }

                // A participant with a profile picture gets an image avatar. A participant whose
                // ProfilePicture is null or empty gets text initials built from their name
                // instead.
                if (!string.IsNullOrEmpty(participant.ProfilePicture))
                {
                    builder.OpenComponent<MudAvatar>(17);
                    builder.AddAttribute(18, "ChildContent", (RenderFragment)(avatar =>
                    {
                        avatar.OpenComponent<MudImage>(19);
                        avatar.AddComponentParameter(20, "Src", participant.ProfilePicture);
                        avatar.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudAvatar>(21);
                    builder.AddAttribute(22, "ChildContent", (RenderFragment)(avatar => avatar.AddContent(23, StringUtility.Initials(participant.Name))));
                    builder.CloseComponent();
                }
            }
        }

        private void BuildFooterContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SendBox>(69);
            // DraftChatMessage is passed in on every render, so when
            // OnIdaSuggestionsDrawerOpenChanged sets it and calls StateHasChanged, the send box
            // receives the selected suggestion.
            builder.AddComponentParameter(70, "MessageToSend", chatViewModel.DraftChatMessage);
            builder.AddComponentParameter(71, "SendMessageCallback", EventCallback.Factory.Create<string>(this, HandleSendMessageAsync));
            // The null is cast to string? so that CanExecute is called with a typed null argument.
            // The result is computed only at render time.
            builder.AddComponentParameter(72, "SendMessageCallbackCanExecute", chatViewModel.SendChatMessageCommand.CanExecute((string?)null));
            builder.AddComponentParameter(73, "Placeholder", Strings.EnterMessagePlaceholder);
            builder.AddComponentParameter(74, "ChatViewModel", (IChatViewModelBase)chatViewModel);
            builder.CloseComponent();
            builder.AddMarkupContent(75, "\r\n    ");

            builder.OpenComponent<AuthorizeView>(76);
            // The suggestions button is rendered only when the user satisfies the "Ida"
            // authorization policy, and nothing is rendered otherwise.
            builder.AddComponentParameter(77, "Policy", "Ida");
            builder.AddAttribute(78, "Authorized", (RenderFragment<AuthenticationState>)(context => suggestions =>
            {
                suggestions.OpenComponent<MudButton>(79);
                suggestions.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnIdaSuggestionsButtonClicked));
                suggestions.AddAttribute(81, "ChildContent", (RenderFragment)(image =>
                {
                    image.OpenComponent<MudImage>(82);
                    image.AddComponentParameter(83, "Src", IdaAvatarImage);
                    image.CloseComponent();
                }));
                suggestions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Get height from top which can be used to determine how much space header takes up in page
        /// </summary>
        public async Task<int> ChatHeaderBottomHeightAsync()
        {
            // This relies on a JavaScript function named GetBottomOfElementById being present on
            // the page. It uses the same BuildId("ChatHeader") id as the header stack, so the two
            // must stay in step.
            return await JS.InvokeAsync<int>("GetBottomOfElementById", BuildId("ChatHeader"));
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Tracking is set up first, and the view model is bound before command notifications
            // are suppressed. After that the navigation handler is attached, and it runs for every
            // location change until Dispose.
            InitializeTracking("chat", "normalChat");

            SetBindingContext(chatViewModel);
            SuppressCommandNotifications();

            navMan.LocationChanged += OnLocationChanged;
        }

    
        public void Dispose()
        {
            // Every handler attached in this class is removed here. If the component is disposed
            // before its first render, the drawer handlers were never added, and removing an
            // unattached handler from an ordinary event has no effect.
            navMan.LocationChanged -= OnLocationChanged;
            drawerManager.OnChatDrawerOpenChanged -= OnChatDrawerOpenChanged;
            drawerManager.OnPersistentDrawerOpenChanged -= OnPersistentDrawerOpenChanged;
            drawerManager.OnIdaChatSuggestionsDrawerOpenChanged -= OnIdaSuggestionsDrawerOpenChanged;

            base.Dispose();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The firstRender check ensures the drawer handlers are attached only once, because
            // attaching them on every render would stack duplicate handlers.
            if (firstRender)
            {
                // Wait until after first render to start subscribing to these events so that the chat view model is instantiated
                drawerManager.OnChatDrawerOpenChanged += OnChatDrawerOpenChanged;
                drawerManager.OnPersistentDrawerOpenChanged += OnPersistentDrawerOpenChanged;
                drawerManager.OnIdaChatSuggestionsDrawerOpenChanged += OnIdaSuggestionsDrawerOpenChanged;
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private void OnChatDrawerOpenChanged(object? sender, ChatDrawerEventArgs chatDrawerEventArgs)
        {
            // Only a transition to closed counts here, and only when the matching parameter has
            // enabled it.
            if (ShouldHandleOnChatDrawerOpenChanged && chatDrawerEventArgs.isOpen == false)
            {
                chatViewModel.InactivateChatCommand.Execute(null);
            }
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // Any navigation whose location is not on the /chat base page inactivates the chat,
            // provided this handling is enabled.
            if (ShouldHandleOnLocationChanged && !navMan.IsOnBasePage("/chat"))
            {
                chatViewModel.InactivateChatCommand.Execute(null);
            }
        }

        private void OnPersistentDrawerOpenChanged(object? sender, PersistentDrawerEventArgs persistentDrawerEventArgs)
        {
            if (ShouldHandleOnPersistentDrawerOpenChanged && persistentDrawerEventArgs.isOpen == false)
            {
                chatViewModel.InactivateChatCommand.Execute(null);
            }
        }

        private void OnIdaSuggestionsDrawerOpenChanged(object? sender, IdaSuggestionsDrawerEventArgs args)
        {
            // The draft is replaced only when the drawer closes with a suggested response that
            // carries a Response. Closing it without a selection leaves the draft untouched.
            if (args.isOpen == false && args.SuggestedResponse?.Response != null)
            {
                // Set the draft chat message equal to the selected suggestion
                chatViewModel.DraftChatMessage = args.SuggestedResponse.Response.Message;
                // This handler is raised by the drawer manager rather than by a Blazor UI event,
                // so no re-render happens on its own, and StateHasChanged is needed to push the
                // new draft to the send box.
                StateHasChanged();
            }
        }

        private async Task HandleSendMessageAsync(string msgToSend)
        {
            // The text entered in the send box is passed unchanged to the send command, and the
            // awaited task completes only when that command finishes.
            await chatViewModel.SendChatMessageCommand.ExecuteAsync(msgToSend);
        }

        private void OnIdaSuggestionsButtonClicked()
        {
            drawerManager.OpenIdaChatSuggestionsDrawer();
        }

        private async Task StartCallAsync(bool withVideo)
        {
            // The participant contacts are gathered before any drawer is closed. The open drawers
            // are then closed and awaited before the action drawer opens as a Call, carrying those
            // contacts and the video flag.
            List<ContactDM> contacts = chatViewModel.GetChatParticipantContacts();
            await drawerManager.CloseOpenDrawersAsync();
            await drawerManager.OpenKnowledgeActionDrawerWithSelectedContactsAsync(KnowledgeItemTypeDM.Call, contacts, withVideo);
        }

    }
}
