/*
 * Hosts a chat view and chooses between IdaChat and NormalChat from the injected root view model's
 * IsIdaChat flag, which is read on each render. It cascades itself under the name "Chat" so that
 * descendants can reach it. It forwards the close-button settings to whichever child is shown and
 * passes the three ShouldHandle flags only to NormalChat. It captures a reference to the rendered
 * child so that ChatHeaderBottomHeightAsync can delegate to that child.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Components.Ida;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class Chat : NowComponent, IDisposable
{
    [Parameter]
    public string ChatThreadId { get; set; } = string.Empty;

    [Parameter]
    public bool ShowCloseButton { get; set; } = false;

    [Parameter]
    public Action? OnCloseButtonClicked { get; set; }

    [Inject]
    IJSRuntime JS { get; set; } = null!;

    [Inject]
    IChatRootViewModel viewModel { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture when NormalChat renders and used only by
    /// ChatHeaderBottomHeightAsync; stays null while IdaChat is the shown child.
    /// </summary>
    NormalChat? _normalChat;

    IdaChat? _idaChat;

    [Parameter]
    public bool ShouldHandleOnChatDrawerOpenChanged { get; set; }

    [Parameter]
    public bool ShouldHandleOnLocationChanged { get; set; }

    [Parameter]
    public bool ShouldHandleOnPersistentDrawerOpenChanged { get; set; }

    /// <summary>
    /// Read from the view model on each access, so if the flag changes between renders the next
    /// render swaps the child component.
    /// </summary>
    private bool IsIdaChat => viewModel.IsIdaChat;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 0);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<CascadingValue<Chat>>(3);
            stackBuilder.AddComponentParameter(4, "Name", "Chat");
            // Passing this lets a descendant declare a cascading parameter named "Chat" of type
            // Chat and call members such as ChatHeaderBottomHeightAsync.
            stackBuilder.AddComponentParameter(5, "Value", this);
            stackBuilder.AddComponentParameter(6, "ChildContent", (RenderFragment)(chatBuilder =>
            {
                if (IsIdaChat)
                {
                    chatBuilder.OpenComponent<IdaChat>(7);
                    chatBuilder.AddComponentParameter(8, "ShowCloseButton", ShowCloseButton);
                    chatBuilder.AddComponentParameter(9, "OnCloseButtonClicked", OnCloseButtonClicked);
                    chatBuilder.AddComponentReferenceCapture(10, value => _idaChat = (IdaChat)value);
                    chatBuilder.CloseComponent();
                    // Returning here skips the NormalChat branch, so each render pass produces
                    // exactly one of the two children.
                    return;
                }

                // Only NormalChat receives the location, chat-drawer and persistent-drawer
                // handling flags; IdaChat gets just the close-button settings.
                chatBuilder.OpenComponent<NormalChat>(11);
                chatBuilder.AddComponentParameter(12, "ShouldHandleOnLocationChanged", ShouldHandleOnLocationChanged);
                chatBuilder.AddComponentParameter(13, "ShouldHandleOnChatDrawerOpenChanged", ShouldHandleOnChatDrawerOpenChanged);
                chatBuilder.AddComponentParameter(14, "ShouldHandleOnPersistentDrawerOpenChanged", ShouldHandleOnPersistentDrawerOpenChanged);
                chatBuilder.AddComponentParameter(15, "ShowCloseButton", ShowCloseButton);
                chatBuilder.AddComponentParameter(16, "OnCloseButtonClicked", OnCloseButtonClicked);
                chatBuilder.AddComponentReferenceCapture(17, value => _normalChat = (NormalChat)value);
                chatBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("chat", "chat");
        SetBindingContext(viewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    public async Task<int> ChatHeaderBottomHeightAsync()
    {
        // Picks the child that matches IsIdaChat now; if that child has not rendered yet, its
        // captured field is still null and the null-forgiving access throws
        // NullReferenceException.
        return !IsIdaChat ? await _normalChat!.ChatHeaderBottomHeightAsync() : await _idaChat!.ChatHeaderBottomHeightAsync();
    }
}
