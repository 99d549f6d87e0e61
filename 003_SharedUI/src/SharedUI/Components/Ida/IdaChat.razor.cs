/*
 * Renders the Ida chat panel: an optional header with a dismissible alert, avatar, topic and clear
 * button, then the message thread and a send box, all drawn from an injected Ida chat view model.
 * Each render reads the view model's messages, user id, draft, topic and whether
 * SendChatMessageCommand can execute, which drives both the busy flag and send enablement.
 * OnInitialized registers tracking, sets the binding context and, when the header is shown,
 * subscribes the alert helper to the view model's NotificationRaised event; Dispose removes it
 * under the same condition. Text typed in the send box reaches HandleSendMessageAsync, while
 * outside callers can push text through SendMessageAsync and the captured SendBox reference.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.Input;
using EverCodo.ChangesMonitoring;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components.Chat;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

/* The code-behind has some unusual structure because of the BuildRenderTree override.
 * This overrides any and all razor markup, so that the .razor can be blank. */

public class IdaChat : ChatComponentBase, IDisposable
{
    /// <summary>
    /// Holds the alert's visibility, severity and text; it is filled by its
    /// NotificationRaisedHandler once subscribed in OnInitialized, and emptied by Reset when the
    /// alert's close icon is clicked.
    /// </summary>
    private readonly AlertNotificationHelper notification = new() { };

    /// <summary>
    /// Assigned by the component reference capture during rendering, so it stays null until the
    /// SendBox has rendered once; SendMessageAsync checks for that.
    /// </summary>
    private SendBox? _sendBox;

    /// <summary>
    /// Provide blazor code to replace this class's razor markup.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
#pragma warning disable
        // When ShowHeader is false none of the header is built, so no element with the ChatHeader
        // id exists and ChatHeaderBottomHeightAsync returns 0 instead of asking the script.
        if (ShowHeader)
        {
            __builder.OpenComponent(0, typeof(MudBlazor.MudStack));
            __builder.AddComponentParameter(1, "Spacing", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(0));
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
            {
                // The null-conditional with a false default means the alert appears only when the
                // helper exists and reports Visible.
                if (notification?.Visible ?? false)
                {
                    __builder2.OpenComponent(3, typeof(MudBlazor.MudAlert));
                    __builder2.AddComponentParameter(4, "Severity", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(notification.Severity));
                    __builder2.AddComponentParameter(5, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(Variant.Filled));
                    __builder2.AddComponentParameter(6, "ShowCloseIcon", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // The close icon resets the helper; the callback is created with this
                    // component as its receiver so Blazor can re-render it after the click, which
                    // hides the alert.
                    __builder2.AddComponentParameter(7, "CloseIconClicked", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MudBlazor.MudAlert>>(EventCallback.Factory.Create<MudBlazor.MudAlert>((object)this, () => notification.Reset())));
                    __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) =>
                    {
                        __builder3.AddContent(9, notification?.Text);
                    }));
                    __builder2.CloseComponent();
                }
                __builder2.OpenComponent(10, typeof(MudBlazor.MudStack));
                // This id must stay the same as the one ChatHeaderBottomHeightAsync passes to the
                // script, or the height lookup targets a missing element.
                __builder2.AddComponentParameter(11, "id", (object)BuildId("ChatHeader"));
                __builder2.AddComponentParameter(12, "Row", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddComponentParameter(13, "Spacing", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(0));
                __builder2.AddComponentParameter(14, "AlignItems", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AlignItems?>((AlignItems?)AlignItems.Center));
                __builder2.AddComponentParameter(15, "Class", (object)"my-2 mr-1");
                __builder2.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) =>
                {
                    // Both the flag and a delegate are needed; ImageMarginClass tests the same
                    // condition, so a change here needs the same change there to keep the avatar
                    // spacing right.
                    if (ShowCloseButton && OnCloseButtonClicked is not null)
                    {
                        __builder3.OpenComponent(17, typeof(Shared.BackButton));
                        __builder3.AddComponentParameter(18, "DismissComponent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        __builder3.AddComponentParameter(19, "CloseIcon", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(MudBlazor.Icons.Material.Filled.Close));
                        // The lambda reads OnCloseButtonClicked when clicked, not when rendered,
                        // so it calls whichever delegate the parameter holds at that moment.
                        __builder3.AddComponentParameter(20, "TriggerDismissComponent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, () => OnCloseButtonClicked())));
                        __builder3.CloseComponent();
                    }
                    __builder3.OpenComponent(21, typeof(MudBlazor.MudImage));
                    __builder3.AddComponentParameter(22, "Src", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("_content/Selrodex.UnifiedClient.SharedUI/images/IdaBlueAvatar.svg"));
                    __builder3.AddComponentParameter(23, "Width", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(56));
                    __builder3.AddComponentParameter(24, "Height", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(40));
                    // Empty when the close button is present and "ml-2" otherwise, so the avatar
                    // gets its own left margin only when nothing sits before it.
                    __builder3.AddComponentParameter(25, "Class", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ImageMarginClass));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(26, "\r\n\r\n            ");
                    __builder3.OpenComponent(27, typeof(MudBlazor.MudStack));
                    __builder3.AddComponentParameter(28, "Spacing", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(0));
                    __builder3.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) =>
                    {
                        __builder4.OpenComponent(30, typeof(MudBlazor.MudText));
                        __builder4.AddComponentParameter(31, "Class", (object)"px-2 overflow-hidden");
                        __builder4.AddComponentParameter(32, "id", (object)BuildId("topic"));
                        __builder4.AddComponentParameter(33, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(Color.Primary));
                        // Together with the overflow-hidden class, this keeps a long topic on one
                        // line and cuts it off with an ellipsis.
                        __builder4.AddComponentParameter(34, "Style", (object)"white-space: nowrap; text-overflow: ellipsis;");
                        __builder4.AddComponentParameter(35, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(Typo.subtitle2));
                        __builder4.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(37, chatViewModel.ChatTopic);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(38, "\r\n                ");
                        __builder4.OpenComponent(39, typeof(MudBlazor.MudText));
                        __builder4.AddComponentParameter(40, "Class", (object)"px-2 overflow-hidden");
                        __builder4.AddComponentParameter(41, "id", (object)BuildId("topic_secondary"));
                        __builder4.AddComponentParameter(42, "Style", (object)"white-space: nowrap; text-overflow: ellipsis;");
                        __builder4.AddComponentParameter(43, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(Typo.subtitle2));
                        __builder4.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(45, Resources.Strings.IdaIndustriallDigitalAssistant);
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(46, "\r\n            ");
                    __builder3.OpenComponent(47, typeof(MudBlazor.MudSpacer));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(48, "\r\n\r\n            ");
                    __builder3.OpenComponent(49, typeof(MudBlazor.MudIconButton));
                    // Runs the view model's ClearCommand with a null parameter, the same call
                    // ClearChatAsync makes.
                    __builder3.AddComponentParameter(50, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => chatViewModel.ClearCommand.ExecuteAsync(null))));
                    // Clearing is blocked whenever IsIdaBusy is true, meaning whenever the send
                    // command cannot execute.
                    __builder3.AddComponentParameter(51, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsIdaBusy));
                    __builder3.AddComponentParameter(52, "id", (object)BuildId("clearBtn"));
                    __builder3.AddComponentParameter(53, "Icon", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(MudBlazor.Icons.Material.Filled.Delete));
                    __builder3.AddComponentParameter(54, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Medium));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.OpenComponent(55, typeof(MessageThread));
        // The thread gets the view model's message list and user id; IsIdaChat is fixed to true
        // and IsIdaBusy mirrors the send command's state.
        __builder.AddComponentParameter(56, "ChatMessages", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<ChatMessageDM>>(chatViewModel.ChatMessages));
        __builder.AddComponentParameter(57, "LocalUserId", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(chatViewModel.AcsUserId));
        __builder.AddComponentParameter(58, "IsIdaChat", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(59, "IsIdaBusy", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsIdaBusy));
        __builder.CloseComponent();
        __builder.AddMarkupContent(60, "\r\n\r\n");
        __builder.OpenComponent(61, typeof(SendBox));
        // The box is seeded from the view model's draft on every render; HandleSendMessageAsync
        // empties that draft before sending.
        __builder.AddComponentParameter(62, "MessageToSend", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(chatViewModel.DraftChatMessage));
        __builder.AddComponentParameter(63, "SendMessageCallback", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, HandleSendMessageAsync)));
        // CanExecute is read at render time, so the box's enabled state only changes when this
        // component re-renders.
        __builder.AddComponentParameter(64, "SendMessageCallbackCanExecute", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(chatViewModel.SendChatMessageCommand.CanExecute(null)));
        __builder.AddComponentParameter(65, "Placeholder", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Resources.Strings.IdaMessagePlaceholder));
        __builder.AddComponentParameter(66, "ChatViewModel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IChatViewModelBase>(chatViewModel));
        // Keeps the rendered SendBox instance so SendMessageAsync can hand text to it.
        __builder.AddComponentReferenceCapture(67, (__value) =>
        {
            _sendBox = (SendBox)__value;
        }
        );
        __builder.CloseComponent();
#pragma warning restore
    }
    #region Injectables
    /// <summary>
    /// Used by ChatHeaderBottomHeightAsync to call the GetBottomOfElementById script function.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Supplies every value the render tree shows and the commands behind the clear button and
    /// sending.
    /// </summary>
    [Inject]
    private IIdaChatViewModel chatViewModel { get; set; }
    #endregion

    #region Parameters

    /// <summary>
    /// When set to <c>true</c>, show the header that displays
    /// error messages and a close (X) button
    /// </summary>
    [Parameter]
    public bool ShowHeader { get; set; } = true;

    /// <summary>
    /// Display or hide the close button in the header.
    /// This only impacts the display of the close button.
    /// LiveClient passes a close delegate to this control, UnifiedClient does not.
    /// It requires considerable effort to move that close method in either direction,
    /// so instead of that, this control will display the close button only if a delegate was passed in.
    /// <see cref="OnCloseButtonClicked"/>
    /// </summary>
    [Parameter]
    public bool ShowCloseButton { get; set; }

    /// <summary>
    /// The method executed when the close button is clicked.
    /// This is typically used by drawers or modals to close the chat.
    /// </summary>
    [Parameter]
    public Action OnCloseButtonClicked { get; set; }

    #endregion Parameters

    #region Public Methods

    /// <summary>
    /// Asks the script for the bottom of the header element and returns the int it gives back; with
    /// the header hidden it returns 0 without a script call.
    /// </summary>
    public async Task<int> ChatHeaderBottomHeightAsync()
    {
        if (ShowHeader)
        {
            return await JS.InvokeAsync<int>("GetBottomOfElementById", BuildId("ChatHeader"));
        }

        return 0;
    }

    #endregion Public Methods

    #region Private Properties

    /// <summary>
    /// Determine if Ida is busy/unavailable.
    /// </summary>
    private bool IsIdaBusy => chatViewModel.SendChatMessageCommand.CanExecute(null) ? false : true;

    /// <summary>
    /// Left margin class for the image avatar.
    /// Set to 0 when a close button is present since it already contains a margin.
    /// </summary>
    private string ImageMarginClass => (ShowCloseButton && OnCloseButtonClicked is not null) ? "" : "ml-2";

    #endregion Private Properties

    #region Lifecycle Methods

    /// <summary>
    /// Base initialization runs first, then tracking and the binding context are set before the
    /// notification subscription.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Registers tracking under the "chat" and "idachat" names.
        InitializeTracking("chat", "idachat");
        SetBindingContext(chatViewModel);

        // The helper only needs events when the header that shows its alert is rendered; Dispose
        // repeats this test when unsubscribing.
        if (ShowHeader && notification is not null)
        {
            // The method group creates a delegate bound to this helper; the removal in Dispose
            // builds an equal delegate, which is what lets the subscription be found and removed.
            chatViewModel.NotificationRaised += notification.NotificationRaisedHandler<ViewModels.Models.ChatNotificationCodeDM, object>;
        }
    }

    /// <summary>
    /// Declared new, but since the class lists IDisposable again, interface calls to Dispose reach
    /// this method, which then runs the base Dispose.
    /// </summary>
    public new void Dispose()
    {
        if (ShowHeader && notification is not null)
        {
            chatViewModel.NotificationRaised -= notification.NotificationRaisedHandler<ViewModels.Models.ChatNotificationCodeDM, object>;
        }

        // Base cleanup runs only after the notification handler has been detached.
        base.Dispose();
    }

    #endregion Lifecycle Methods

    #region Callbacks

    /// <summary>
    /// Clears the draft and sends the message entered in the send box.
    /// </summary>
    private async Task HandleSendMessageAsync(string msgToSend)
    {
        // The draft is cleared before awaiting the send, so the box empties at once; the text is
        // not lost because it has already been passed in as msgToSend.
        chatViewModel.DraftChatMessage = string.Empty;

        // The entered text goes to the send command as its parameter.
        await chatViewModel.SendChatMessageCommand.ExecuteAsync(msgToSend);
    }

    #endregion Callbacks

    #region Public Methods

    /// <summary>
    /// Request that the chat be cleared.
    /// </summary>
    private async Task ClearChatAsync()
    {
        // Same command the header's clear button runs directly.
        await chatViewModel.ClearCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Sends the message.
    /// </summary>
    /// <param name="message">The message.</param>
    public async Task SendMessageAsync(string message)
    {
        // Does nothing for a null or empty message, or before the SendBox has rendered and been
        // captured; otherwise the send box does the sending.
        if (_sendBox is not null && !string.IsNullOrEmpty(message))
        {
            await _sendBox.SendMessageAsync(message);
        }
    }

    #endregion Public Methods
}
