/*
 * Renders a chat input row, a text field and a send button, in MudBlazor components built by hand
 * in BuildRenderTree. Typed text is held in MessageToSend. On each text change it is copied into
 * the chat view model's DraftChatMessage. It is replaced from that property when the view model
 * reports a non-empty draft. Button clicks and plain Enter both go through SendMessageAsync, which
 * clears the box before handing the text to the parent's callback. The view model subscription is
 * added after the first render and removed in Dispose.
 */
using System.Linq.Expressions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat
{
    public class SendBox : NowComponent, IDisposable
    {
        private const string SendIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>";

        /// <summary>
        /// Set by KeyDownHandler but only read while building the render tree, so a new value
        /// reaches the text field's KeyDownPreventDefault on the next render.
        /// </summary>
        private bool _preventDefault;
        [Parameter, EditorRequired] public EventCallback<string> SendMessageCallback { get; set; }

        [Parameter, EditorRequired] public bool SendMessageCallbackCanExecute { get; set; }
        [Parameter, EditorRequired] public IChatViewModelBase ChatViewModel { get; set; }
        [Parameter, EditorRequired] public string Placeholder { get; set; } = string.Empty;
        /// <summary>
        /// Although it is a parameter, the component also writes it itself: on each value change,
        /// on Alt+Enter, from the view model draft and when clearing after a send.
        /// </summary>
        [Parameter] public string MessageToSend { get; set; } = string.Empty;

        /// <summary>
        /// Static so other code can read the height without an instance; it is also this row's
        /// MaxHeight.
        /// </summary>
        public static string SendBoxHeight => "62px";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "id", BuildId("sendBox"));
            builder.AddComponentParameter(2, "Elevation", 0);
            builder.AddComponentParameter(3, "Outlined", false);
            builder.AddComponentParameter(4, "Class", "d-flex justify-content-start align-content-center align-center px-2 mt-2");
            builder.AddComponentParameter(5, "MaxHeight", SendBoxHeight);
            builder.AddComponentParameter(6, "Width", "100%");
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(outerBuilder =>
            {
                outerBuilder.OpenComponent<MudSpacer>(8);
                outerBuilder.CloseComponent();

                outerBuilder.OpenComponent<MudPaper>(10);
                outerBuilder.AddComponentParameter(11, "Class", "rounded-lg d-flex flex-grow-1 align-content-center align-center my-0");
                outerBuilder.AddComponentParameter(12, "Style", "background-color:#F5F5F5");
                outerBuilder.AddComponentParameter(13, "Outlined", false);
                outerBuilder.AddComponentParameter(14, "Width", "100%");
                outerBuilder.AddComponentParameter(15, "ChildContent", (RenderFragment)(innerBuilder =>
                {
                    innerBuilder.OpenComponent<MudTextField<string>>(16);
                    innerBuilder.AddComponentParameter(17, "id", BuildId("messageBox"));
                    innerBuilder.AddComponentParameter(18, "Placeholder", Placeholder);
                    innerBuilder.AddComponentParameter(19, "Underline", false);
                    innerBuilder.AddComponentParameter(20, "Immediate", true);
                    innerBuilder.AddComponentParameter(21, "Margin", Margin.Dense);
                    innerBuilder.AddComponentParameter(22, "Class", "px-4 mt-3 mb-1");
                    innerBuilder.AddComponentParameter(23, "Lines", 3);
                    innerBuilder.AddComponentParameter(24, "Style", "font-size: 14px!important");
                    innerBuilder.AddComponentParameter(25, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDownHandler));
                    innerBuilder.AddComponentParameter(26, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
                    innerBuilder.AddComponentParameter(27, "KeyDownPreventDefault", _preventDefault);
                    innerBuilder.AddComponentParameter(28, "For", (Expression<Func<string>>)(() => MessageToSend));
                    innerBuilder.AddComponentParameter(29, "Value", MessageToSend);
                    // With Immediate set to true, every keystroke writes the field's value back
                    // into MessageToSend, which keeps the Disabled check on the button current.
                    innerBuilder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => MessageToSend = value));
                    innerBuilder.CloseComponent();

                    innerBuilder.OpenComponent<MudButton>(32);
                    innerBuilder.AddComponentParameter(33, "id", BuildId("sendBtn"));
                    // The button is off while the parent says sending is not allowed or the box is
                    // empty, for example when MessageToSend is "".
                    innerBuilder.AddComponentParameter(34, "Disabled", !SendMessageCallbackCanExecute || string.IsNullOrEmpty(MessageToSend));
                    // The lambda calls SendMessageAsync with no argument, so the current
                    // MessageToSend is sent.
                    innerBuilder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendMessageAsync()));
                    innerBuilder.AddComponentParameter(36, "Size", Size.Large);
                    innerBuilder.AddComponentParameter(37, "StartIcon", SendIcon);
                    innerBuilder.AddComponentParameter(38, "ButtonType", ButtonType.Submit);
                    innerBuilder.CloseComponent();
                }));
                outerBuilder.CloseComponent();

                outerBuilder.OpenComponent<MudSpacer>(40);
                outerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("chat", "sendBox");
        }

        public void Dispose()
        {
            if (ChatViewModel != null)
            {
                ChatViewModel.PropertyChanged -= HandleChatViewModelPropertyChanged;
            }
            base.Dispose();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Subscribes only once, on the first render, and then re-renders so the box reflects
            // the component's current state.
            if (firstRender && ChatViewModel != null)
            {
                ChatViewModel.PropertyChanged += HandleChatViewModelPropertyChanged;
                StateHasChanged();
            }
        }

        private void HandleChatViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An empty or null draft is ignored, so clearing the draft in the view model never
            // empties the text box through this path.
            if (e.PropertyName == nameof(IChatViewModelBase.DraftChatMessage) && ChatViewModel != null && !string.IsNullOrEmpty(ChatViewModel.DraftChatMessage))
            {
                MessageToSend = ChatViewModel.DraftChatMessage;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Does nothing when the parent disallows sending. A non-empty message argument replaces
        /// the box text first. For example, with MessageToSend "hi" and no argument, "hi" is copied
        /// out, the box is cleared and re-rendered, and only then does the callback receive "hi".
        /// Empty text is never sent.
        /// </summary>
        public async Task SendMessageAsync(string message = null)
        {
            if (!SendMessageCallbackCanExecute)
            {
                return;
            }

            if (!string.IsNullOrEmpty(message))
            {
                MessageToSend = message;
            }

            if (!string.IsNullOrEmpty(MessageToSend))
            {
                var messageToSend = MessageToSend;
                MessageToSend = string.Empty;
                StateHasChanged();

                await SendMessageCallback.InvokeAsync(messageToSend);
            }
        }

        private async Task KeyDownHandler(KeyboardEventArgs e)
        {
            // Plain Enter sends, and Alt+Enter appends a newline to MessageToSend. Shift+Enter
            // matches neither branch, so the flag stays false and the text field handles the key
            // itself.
            _preventDefault = e.Key == "Enter" && !e.AltKey && !e.ShiftKey;
            if (_preventDefault)
            {
                await SendMessageAsync();
            }
            else if (e.Key == "Enter" && e.AltKey)
            {
                _preventDefault = true;
                MessageToSend += Environment.NewLine;
            }
        }

        /// <summary>
        /// Ignores its argument and copies MessageToSend into DraftChatMessage, only when a view
        /// model is set.
        /// </summary>
        private void OnTextChanged(string text)
        {
            if (ChatViewModel != null)
            {
                ChatViewModel.DraftChatMessage = MessageToSend;
            }
        }
    }
}
