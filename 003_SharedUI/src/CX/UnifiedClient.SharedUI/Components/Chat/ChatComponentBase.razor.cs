/*
 * Provides chat behaviour shared by components built on it. It subscribes to the chat view model's
 * NotificationRaised on initialization and unsubscribes on Dispose. A GoToMessageDate notification
 * carrying a DateTimeOffset is stored and a re-render is requested. After the next render, if a
 * MessageThread is set, the thread jumps to that date and the request is cleared.
 * HandleGetPreviousPageAsync loads an older page and reports back whether more pages remain.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class ChatComponentBase : NowComponent, IDisposable
{
    [Inject]
    NavigationManager navigationManager { get; set; } = null!;

    [Inject]
    IChatViewModel chatViewModel { get; set; } = null!;

    [Inject]
    IBrowser browser { get; set; } = null!;

    [Inject]
    IJSRuntime jsRuntime { get; set; } = null!;

    protected MessageThread? MessageThread { get; set; }

    /// <summary>
    /// Pending jump target, carried from the notification to the render that acts on it; null means
    /// no jump is pending.
    /// </summary>
    private DateTimeOffset? _requestedGoToMessageDate;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "}\r\n");
    }

    protected override void OnInitialized()
    {
        InitializeTracking("chat", "componentBase");

        chatViewModel.NotificationRaised += OnNotificationRaised;
    }

    public void Dispose()
    {
        chatViewModel.NotificationRaised -= OnNotificationRaised;
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // If MessageThread is still null the request stays pending, and the check runs again after
        // each later render until a thread is available.
        if (MessageThread != null && _requestedGoToMessageDate != null)
        {
            await MessageThread.GoToMessageAsync(_requestedGoToMessageDate);
            // Cleared only after the await completes, so later renders do not repeat the jump.
            _requestedGoToMessageDate = null;
        }
        
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Virtual so derived chat components can extend the handling; a GoToMessageDate notification
    /// whose payload is not a DateTimeOffset is ignored.
    /// </summary>
    protected virtual void OnNotificationRaised(NotificationArgs<ChatNotificationCodeDM, object> notification)
    {
        if (notification.Code == ChatNotificationCodeDM.GoToMessageDate)
        {
            if (notification.Payload is DateTimeOffset messageDateTime)
            {
                _requestedGoToMessageDate = messageDateTime;
                this.StateHasChanged();
            }
        }
    }

    protected async Task HandleGetPreviousPageAsync(ChatPreviousPageRequest ppr)
    {
        await chatViewModel.GetPreviousPageCommand.ExecuteAsync(null);
        // Copied after the command finishes, so the caller's request object carries the flag as
        // updated by the page load.
        ppr.MorePages = chatViewModel.MorePages;
    }
}
