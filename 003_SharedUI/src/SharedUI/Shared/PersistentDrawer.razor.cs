/*
 * Hosts a side panel made of a mini Drawer and a separate caption settings drawer. The mini Drawer
 * holds a carousel of chat, caption suggestions, call media and, for users who pass the
 * ParticipantsList policy, the participant list. Other code calls Show to pick a pane, and Show
 * maps the requested content to a carousel index and re-renders. Closing goes through
 * drawerManager. From the first render until Dispose, the component listens to drawerManager's
 * OnPersistentDrawerOpenChanged event and uses it to shut the caption settings drawer.
 */
using System;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class PersistentDrawer : NowComponent, IDisposable
{
    /// <summary>
    /// These indexes must match the order in which BuildRenderTree adds carousel items. If the
    /// items are reordered without updating them, Show selects the wrong pane.
    /// </summary>
    private const int ChatIndex = 0;
    private const int IdaCaptionsIndex = 1;
    private const int CallMediaIndex = 2;
    private const int ParticipantsListIndex = 3;

    /// <summary>
    /// The open state comes from the parent. This component only asks drawerManager to close the
    /// drawer.
    /// </summary>
    [Parameter] public bool DrawerOpen { get; set; }
    [Inject] private IDrawerManager drawerManager { get; set; } = null!;
    [Parameter] public string Title { get; set; } = string.Empty;

    private bool _closedCaptionsSettingsDrawerOpen = false;

    /// <summary>
    /// Holds the latest Show request. Content picks the pane, and ChatDrawerEventArgs, when
    /// present, supplies the chat thread id.
    /// </summary>
    PersistentDrawerEventArgs _args = new(PersistentDrawerContent.None);
    /// <summary>
    /// A value of -1 selects no carousel item. SetIndex changes it, and the carousel receives it as
    /// SelectedIndex.
    /// </summary>
    int _selectedIndex = -1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Drawer>(0);
        builder.AddAttribute(1, "DrawerOpen", DrawerOpen);
        builder.AddAttribute(2, "DrawerVariant", DrawerVariant.Mini);
        builder.AddAttribute(3, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, OnClosePersistentDrawer));
        builder.AddAttribute(4, "Title", Title);
        builder.AddAttribute(5, "TopRow", false);
        builder.AddAttribute(6, "Child", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<MudCarousel<object>>(7);
            drawer.AddAttribute(8, "Class", "mud-width-full");
            drawer.AddAttribute(9, "Style", "height:100%;");
            drawer.AddAttribute(10, "SelectedIndex", _selectedIndex);
            drawer.AddAttribute(11, "ShowArrows", false);
            drawer.AddAttribute(12, "ShowBullets", false);
            drawer.AddAttribute(13, "EnableSwipeGesture", false);
            drawer.AddAttribute(14, "AutoCycle", false);
            drawer.AddAttribute(15, "ChildContent", (RenderFragment)(carousel =>
            {
                carousel.OpenComponent<MudCarouselItem>(16);
                carousel.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Components.Chat.Chat>(18);
                    // Without chat-specific arguments, the thread id passed is null.
                    item.AddAttribute(19, "ChatThreadId", _args.ChatDrawerEventArgs?.chatThreadId);
                    item.AddAttribute(20, "ShouldHandleOnPersistentDrawerOpenChanged", true);
                    item.AddAttribute(21, "ShowCloseButton", true);
                    item.AddAttribute(22, "OnCloseButtonClicked", (Action)OnClosePersistentDrawer);
                    item.CloseComponent();
                }));
                carousel.CloseComponent();

                carousel.OpenComponent<MudCarouselItem>(23);
                carousel.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Components.Ida.IdaCaptionSuggestions>(25);
                    item.AddAttribute(26, "ShowCloseButton", true);
                    item.AddAttribute(27, "OnCloseButtonClicked", (Action)OnClosePersistentDrawer);
                    item.AddAttribute(28, "ShowMenuButton", true);
                    item.AddAttribute(29, "OnMenuButtonClicked", (Action)ToggleClosedCaptionsSettingsDrawer);
                    item.CloseComponent();
                }));
                carousel.CloseComponent();

                carousel.OpenComponent<MudCarouselItem>(30);
                carousel.AddAttribute(31, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Components.KnowledgeCollection.KnowledgeCollectionCallMedia>(32);
                    item.CloseComponent();
                }));
                carousel.CloseComponent();

                // The participant pane is added only when the policy passes. For other users the
                // carousel has three items.
                carousel.OpenComponent<AuthorizeView>(33);
                carousel.AddAttribute(34, "Policy", "ParticipantsList");
                carousel.AddAttribute(35, "Authorized", (RenderFragment<AuthenticationState>)(state => authorized =>
                {
                    authorized.OpenComponent<MudCarouselItem>(36);
                    authorized.AddAttribute(37, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<Components.Call.Shared.ParticipantsList>(38);
                        item.CloseComponent();
                    }));
                    authorized.CloseComponent();
                }));
                carousel.CloseComponent();
            }));
            drawer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Drawer>(39);
        builder.AddAttribute(40, "Title", Strings.CaptionSettings);
        builder.AddAttribute(41, "CloseButtonIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
        // Any value change reported by this drawer flips the flag, and the bool it carries is
        // ignored.
        builder.AddAttribute(42, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, ToggleClosedCaptionsSettingsDrawer));
        builder.AddAttribute(43, "DrawerOpen", _closedCaptionsSettingsDrawerOpen);
        builder.AddAttribute(44, "Child", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<Components.Call.Settings.ClosedCaptionsSettings>(45);
            drawer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new[] { "persistentDrawer" });
    }

	public new void Dispose()
	{
		drawerManager.OnPersistentDrawerOpenChanged -= OnPersistentDrawerOpenChanged;
		base.Dispose();
	}

    protected override void OnAfterRender(bool firstRender)
    {
        // The handler is attached once, after the first render, so events raised before then are
        // not seen. Dispose removes the same handler so drawerManager stops calling into a
        // disposed component.
        if (firstRender)
        {
            drawerManager.OnPersistentDrawerOpenChanged += OnPersistentDrawerOpenChanged;
        }
    }

    /// <summary>
    /// This overload lets callers pass extra data such as a chat thread id. The
    /// PersistentDrawerContent overload builds arguments that carry only the content.
    /// </summary>
    public void Show(PersistentDrawerEventArgs drawerEventArgs)
    {
        _args = drawerEventArgs;
        SetIndex();
    }

	public void Show(PersistentDrawerContent content)
	{
		_args = new(content);
		SetIndex();
	}

    void SetIndex()
    {
        // None and any unlisted value map to -1, which selects no pane. StateHasChanged is needed
        // because Show is called from outside this component's own event handlers, so Blazor would
        // not re-render by itself.
        _selectedIndex = _args.Content switch
        {
            PersistentDrawerContent.Chat => ChatIndex,
            PersistentDrawerContent.IdaCaptions => IdaCaptionsIndex,
            PersistentDrawerContent.CallMedia => CallMediaIndex,
            PersistentDrawerContent.ParticipantsList => ParticipantsListIndex,
            _ => -1
        };

        StateHasChanged();
    }

    private void OnClosePersistentDrawer()
    {
        // Resetting the stored arguments drops any chat thread id before drawerManager is asked to
        // close the drawer.
        _args = new(PersistentDrawerContent.None);
        drawerManager.ClosePersistentDrawer();
    }

    private void ToggleClosedCaptionsSettingsDrawer()
    {
        _closedCaptionsSettingsDrawerOpen = !_closedCaptionsSettingsDrawerOpen;
        StateHasChanged();
    }

    private void OnPersistentDrawerOpenChanged(object? sender, PersistentDrawerEventArgs drawerEventArgs)
    {
        // Whatever the main drawer's new state, the caption settings drawer is shut, so any change
        // to the main drawer leaves it closed.
        _closedCaptionsSettingsDrawerOpen = false;
        StateHasChanged();
    }
}
