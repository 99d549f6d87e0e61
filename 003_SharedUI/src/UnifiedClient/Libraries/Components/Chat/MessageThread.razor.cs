using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Ida;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using System.Collections.Concurrent;
using Selrodex.UnifiedClient.SharedUI.Shared;
using static MudBlazor.Colors;
using Selrodex.UnifiedClient.SharedUI.Pages;
using System.Globalization;
using System.Windows.Input;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

/// <summary>
/// An MudPaper element. Allows a user to scroll through chat messages.
/// </summary>
public partial class MessageThread : NowComponent, IDisposable
{
    /// <summary>
    /// A list of ChatMessage objects.
    /// </summary>
    [Parameter, EditorRequired]
    public List<ChatMessageDM> ChatMessages { get; set; } = new();

    /// <summary>
    /// Represents the number of participants in the current chat session.
    /// </summary>
    [Parameter]
    public int ChatParticipantsCount { get; set; } = 2;

    /// <summary>
    /// A string representing the logged in user's unique ID.
    /// </summary>
    [Parameter, EditorRequired]
    public string LocalUserId { get; set; } = string.Empty;
    
    /// <summary>
    /// A callback method to get the previous page of chat messages.
    /// </summary>
    [Parameter]
    public EventCallback<ChatPreviousPageRequest> GetPreviousPageCallback { get; set; }

    /// <summary>
    /// True if there are more messages in the infinite scroll that have not yet been loaded.
    /// </summary>
    [Parameter]
    public bool MorePages { get; set; } = true;

    /// <summary>
    /// Whether or not we're viewing an IDA chat.
    /// </summary>
    [Parameter]
    public bool IsIdaChat { get; set; } = false;

    /// <summary>
    /// Whether or not the IDA is still thinking or processing. This is used to determine if we should show the loading spinner.
    /// </summary>
    [Parameter]
    public bool IsIdaBusy { get; set; } = false;

    /// <summary>
    /// The cascading parameter to get our parent Chat component.
    /// </summary>
    [CascadingParameter(Name = "Chat")]
    public Chat? Chat { get; set; }

    /// <summary>
    /// The ChatPage component that is our grandparent. This will be auto-populated by the parent.
    /// </summary>
    [CascadingParameter(Name = "ChatPage")]
    public ChatPage? ChatPage { get; set; }

    /// <summary>
    /// The cascading parameter to get our parent AskIda component.
    /// </summary>
    [CascadingParameter(Name = "AskIda")]
    public Pages.AskIda? AskIda { get; set; }

    /// <summary>
    /// The ICommand that will be executed when a user clicks on a link in the message thread.
    /// </summary>
    [Parameter]
    public ICommand? MarkdownLinkCommand { get; set; }

    [Inject] private IDialogService Dialog { get; set; } = default!;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Inject] private IChatLink chatLink { get; set; } = default!;

    private string _id = Guid.NewGuid().ToString();

    private string _messageThreadHeight = $"calc(100vh - 156px - 128px - 68px)";

    private string _messageBubbleWidth => LayoutViewModel.IsMobile ? MessageBubbleWidthMobileScreen : MessageBubbleWidthFullScreen;

    private const string MessageBubbleWidthFullScreen = "85%";

    private const string MessageBubbleWidthMobileScreen = "95%";

    private const string PaddingLg = "68";

    private const string PaddingXs = "36";

    private const string PaddingAskIdaXs = "132";

    protected override void OnInitialized()
    {
        InitializeTracking("chat", new[] { "messageThread" });
        StartProcessingBreakpointChanges(null);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (ChatPage is not null && Chat is not null)
            {
                var footerHeigt = await Chat.ChatHeaderBottomHeightAsync();
                var chatPageHeight = await ChatPage.ChatTop();
                _messageThreadHeight = $"calc(100vh - {chatPageHeight}px - {footerHeigt}px - {PaddingLg}px)";
            }
            else if (AskIda is not null)
            {
                var top = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("messageThreadId"));
                _messageThreadHeight = $"calc(100dvh - {top}px - {SendBox.SendBoxHeight} - {PaddingAskIdaXs}px)";
            }
            else
            {
                var top = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("messageThreadId"));
                _messageThreadHeight = $"calc(100dvh - {top}px - {SendBox.SendBoxHeight} - {PaddingXs}px)";
            }
            StateHasChanged();
        }
    }

    private Color GetAvatarColor()
    {
        if (IsIdaChat is false) return Color.Default;

        return Color.Primary;
    }

    private string GetAvatarImageSource()
    {
        if (IsIdaChat) return "_content/Selrodex.UnifiedClient.SharedUI/images/IdaBlueAvatar.svg";

        return string.Empty;
    }

    private string GetMessageDateTimeString(ChatMessageDM message)
    {
        DateTimeOffset ChatTime;
        DateTimeOffset CurrentTime;
        string FormattedDateTime = string.Empty;

        ChatTime = message.CreatedOn.ToLocalTime().DateTime;
        CurrentTime = DateTimeOffset.Now;

        if (ChatTime.Date == CurrentTime.Date)
        {
            FormattedDateTime = ChatTime.ToString("t");
        }
        else if ((CurrentTime.Subtract(ChatTime)).TotalDays < 7)
        {
            if (ChatTime.Date == CurrentTime.AddDays(-1).Date)
            {
                FormattedDateTime = Strings.Yesterday + " " + ChatTime.ToString("t");
            }
            else
            {
                FormattedDateTime = ChatTime.ToString("dddd") + ", " + ChatTime.ToString("t");
            }
        }
        else if (ChatTime.Year != CurrentTime.Year)
        {
            FormattedDateTime = ChatTime.ToString("d") + " " + ChatTime.ToString("t");
        }
        else
        {
            FormattedDateTime = ChatTime.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern.Replace("y", "").Trim(DateTimeFormatInfo.CurrentInfo.DateSeparator.ToCharArray())) + " " + ChatTime.ToString("t");
        }

        return FormattedDateTime;
    }

    private bool IsContextAvailable(ChatMessageDM message)
    {
        var iChatMessage = message as IdaChatMessageDM;
        if (IsIdaChat)
        {
            return string.IsNullOrEmpty(iChatMessage?.Context) == false;
        }

        return false;
    }

    private bool IsReferenceAvailable(ChatMessageDM message)
    {
        var iChatMessage = message as IdaChatMessageDM;
        return IsIdaChat && iChatMessage?.References.Count > 0;
    }

    private void OpenContextDialog(ChatMessageDM message)
    {
        if (IsContextAvailable(message))
        {
            var iChatMessage = message as IdaChatMessageDM;
            if (iChatMessage is not null)
            {
                ChatContextDialog.ShowChatContextDialog(Dialog, iChatMessage?.Context?.Trim() ?? string.Empty, iChatMessage?.RawContext?.Trim() ?? iChatMessage?.Context?.Trim() ?? string.Empty, MarkdownLinkCommand);
            }
        }
    }

    private async Task<bool> GetPreviousPageAsync()
    {
        ChatPreviousPageRequest prr = new ChatPreviousPageRequest();

        if (GetPreviousPageCallback.HasDelegate) await GetPreviousPageCallback.InvokeAsync(prr);

        MorePages = prr.MorePages;

        return prr.MorePages;
    }

    /// <summary>
    /// Goes to a given message on a certain date.
    /// </summary>
    /// <param name="date">DateTimeOffset?</param>
    /// <returns>async Task</returns>
    public async Task GoToMessageAsync(DateTimeOffset? date)
    {
        // if we can't find something to scroll to, fall back on returning the newest
        if (date is not null)
        {
            string? messageId = ChatMessages.LastOrDefault()?.SequenceId;

            // go from oldest message to newest
            foreach (var message in ChatMessages)
            {
                if (message.CreatedOn >= date)
                {
                    messageId = message.SequenceId;
                    break;
                }
            }

            if (messageId is not null) await JS.InvokeVoidAsync("ScrollElementIntoView", BuildId($"{_id}-{messageId}"), "instant");
        }
    }
}
