/*
 * Shows final and partial closed captions in a scrollable MudPaper and keeps the view pinned to
 * the bottom as captions arrive, unless the user has scrolled away or a caption is selected. When
 * suggestions are enabled, clicking a caption selects it, moves it above both lists, notifies the
 * parent and scrolls to the top; a later user scroll or click unselects it. Scroll position is
 * read and written through JavaScript interop functions that find the element by Id. A floating
 * button appears whenever the content overflows but is not at the bottom. The drawer-manager
 * subscription is added after the first render and removed in Dispose.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class ClosedCaptionsContainer : NowComponent, IDisposable
{
    private const string CaptionsStyle = @"<style>
    .captions-container {
        position: relative;
        background-color: transparent;
    }

    .captions-bottom-button {
        position: fixed;
        bottom: -12px;
        right: -12px;
    }
</style>

";

    private const string BottomButtonIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,2C6.48,2,2,6.48,2,12c0,5.52,4.48,10,10,10s10-4.48,10-10C22,6.48,17.52,2,12,2z M12,15.5L7.5,11l1.42-1.41L12,12.67 l3.08-3.08L16.5,11L12,15.5z\"/>";

    [Parameter]
    public IReadOnlyCollection<ContactClosedCaption> PartialCaptions { get; set; } = new List<ContactClosedCaption>();

    [Parameter]
    public IReadOnlyCollection<ContactClosedCaption> FinalCaptions { get; set; } = new List<ContactClosedCaption>();

    /// <summary>
    /// The initializer runs once per instance, so each container without an explicit Id gets a
    /// distinct "paperList0", "paperList1" and so on from the static counter; every interop call
    /// relies on this Id matching exactly one element.
    /// </summary>
    [Parameter]
    public string Id { get; set; } = $"paperList{idCounter++}";

    /// <summary>
    /// Gets or sets the container's CSS class.
    /// </summary>
    [Parameter]
    public string Class { get; set; } = "";

    [Parameter]
    public string Height { get; set; } = "100%";

    [Parameter]
    public EventCallback<ContactClosedCaption> OnClosedCaptionClicked { get; set; }

    [Parameter]
    public bool EnableSuggestions { get; set; }

    [Parameter]
    public bool ClosedCaptionsTranslationActive { get; set; }

    /// <summary>
    /// Recomputed after every render, on user scrolls and on drawer changes; true only when a
    /// scrollbar exists and the view is not at the bottom.
    /// </summary>
    private bool _showButton = false;
    /// <summary>
    /// Set just before the selection's scroll-to-top so that the scroll event it fires is swallowed
    /// once instead of unselecting the caption it was meant to show.
    /// </summary>
    private bool _ignoreScroll = false;

    /// <summary>
    /// Holds the single selected caption; its Selected flag is also set to true, and both lists use
    /// that flag to leave it out.
    /// </summary>
    private ContactClosedCaption? _selectedCaption = null;

    private string _paperClass
    {
        get => $"{Class} overflow-x-hidden overflow-y-auto captions-container";
    }

    private static int idCounter { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, CaptionsStyle);
        builder.OpenComponent<MudPaper>(1);
        builder.AddComponentParameter(2, "id", Id);
        builder.AddComponentParameter(3, "Class", _paperClass);
        builder.AddComponentParameter(4, "Elevation", 0);
        builder.AddComponentParameter(5, "MaxWidth", "600px");
        builder.AddComponentParameter(6, "Height", Height);
        // Scroll events from the paper drive OnScrollAsync, which is what unselects a caption when
        // the user scrolls.
        builder.AddComponentParameter(7, "onscroll", EventCallback.Factory.Create<EventArgs>(this, new Func<Task>(OnScrollAsync)));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            // The selected caption is drawn first, above both lists, so scrolling to the top
            // brings it into view.
            if (_selectedCaption is not null)
            {
                paperBuilder.OpenComponent<ClosedCaptionComponent>(9);
                paperBuilder.AddComponentParameter(10, "ContactClosedCaption", _selectedCaption);
                paperBuilder.AddComponentParameter(11, "OnClicked", EventCallback.Factory.Create<ContactClosedCaption>(this, new Action<ContactClosedCaption>(HandleCaptionClickedAsync)));
                paperBuilder.AddComponentParameter(12, "EnableSuggestions", EnableSuggestions);
                paperBuilder.CloseComponent();
            }

            paperBuilder.OpenComponent<Collection<ContactClosedCaption>>(13);
            paperBuilder.AddComponentParameter(14, "Items", FinalCaptions);
            paperBuilder.AddComponentParameter(15, "Spacing", 2);
            paperBuilder.AddAttribute(16, "ItemTemplate", (RenderFragment<ContactClosedCaption>)(closedCaption => itemBuilder =>
            {
                // Selected captions are skipped here so a caption never appears twice.
                if (!closedCaption.Selected)
                {
                    itemBuilder.OpenComponent<ClosedCaptionComponent>(17);
                    itemBuilder.AddComponentParameter(18, "ContactClosedCaption", closedCaption);
                    itemBuilder.AddComponentParameter(19, "OnClicked", EventCallback.Factory.Create<ContactClosedCaption>(this, new Action<ContactClosedCaption>(HandleCaptionClickedAsync)));
                    itemBuilder.AddComponentParameter(20, "EnableSuggestions", EnableSuggestions);
                    itemBuilder.CloseComponent();
                }
            }));
            paperBuilder.CloseComponent();

            paperBuilder.OpenComponent<Collection<ContactClosedCaption>>(21);
            paperBuilder.AddComponentParameter(22, "Items", PartialCaptions);
            paperBuilder.AddComponentParameter(23, "Spacing", 2);
            paperBuilder.AddComponentParameter(24, "Class", "mt-2");
            paperBuilder.AddAttribute(25, "ItemTemplate", (RenderFragment<ContactClosedCaption>)(closedCaption => itemBuilder =>
            {
                if (!closedCaption.Selected)
                {
                    itemBuilder.OpenComponent<ClosedCaptionComponent>(26);
                    itemBuilder.AddComponentParameter(27, "ContactClosedCaption", closedCaption);
                    itemBuilder.AddComponentParameter(28, "OnClicked", EventCallback.Factory.Create<ContactClosedCaption>(this, new Action<ContactClosedCaption>(HandleCaptionClickedAsync)));
                    // While translation is active, partial captions hide suggestions, and a
                    // caption not yet in the caption language shows the buffering indicator
                    // instead.
                    itemBuilder.AddComponentParameter(29, "EnableSuggestions", EnableSuggestions && !ClosedCaptionsTranslationActive);
                    itemBuilder.AddComponentParameter(30, "ShowBuffering", ClosedCaptionsTranslationActive && !closedCaption.ClosedCaption.IsInCaptionLanguage);
                    itemBuilder.CloseComponent();
                }
            }));
            paperBuilder.CloseComponent();

            if (_showButton)
            {
                paperBuilder.OpenComponent<MudIconButton>(31);
                paperBuilder.AddComponentParameter(32, "Class", "captions-bottom-button");
                paperBuilder.AddComponentParameter(33, "Icon", BottomButtonIcon);
                paperBuilder.AddComponentParameter(34, "Color", Color.Info);
                paperBuilder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(HandleBottomButtonClickedAsync)));
                paperBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "captions", "closedCaptionsContainer" });
    }

    protected override async Task OnParametersSetAsync()
    {
        if (_selectedCaption is null)
        {
            // The position is checked before the new captions render, so a user who has scrolled
            // up to read is not pulled back down.
            if (await JS.InvokeAsync<bool>("IsScrolledToBottom", Id))
            {
                await ScrollToBottomAsync();
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render because new captions can change whether a scrollbar exists or
        // whether the view is still at the bottom.
        await SetShowButtonAsync();

        if (firstRender)
        {
            // Subscribing only on the first render avoids adding the handler more than once; the
            // following StateHasChanged re-renders so the button state just computed appears.
            drawerManager.OnIdaCaptionSuggestionsDrawerOpenChanged += HandleIdaCaptionSuggestionsDrawerOpenChangedAsync;
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        drawerManager.OnIdaCaptionSuggestionsDrawerOpenChanged -= HandleIdaCaptionSuggestionsDrawerOpenChangedAsync;

        base.Dispose();
    }

    /// <summary>
    /// A scroll is either the one caused by selecting a caption, which only clears the flag, or a
    /// user scroll, which unselects the caption and refreshes the button.
    /// </summary>
    private async Task OnScrollAsync()
    {
        if (_ignoreScroll)
        {
            _ignoreScroll = false;
        }
        else
        {
            UnselectCaption();
            await SetShowButtonAsync();
            StateHasChanged();
        }
    }

    private async Task SetShowButtonAsync()
    {
        var hasScrollbar = await JS.InvokeAsync<bool>("HasVerticalScrollbar", Id);
        var isScrolledToBottom = await JS.InvokeAsync<bool>("IsScrolledToBottom", Id);

        // For example, overflowing content scrolled halfway up gives true, while content with no
        // scrollbar gives false whatever the scroll position is.
        _showButton = hasScrollbar && !isScrolledToBottom;
    }

    private async Task ScrollToTopAsync(ContactClosedCaption caption)
    {
        // The selected caption is rendered first inside the paper, so scrollTop 0 shows it.
        await JS.InvokeVoidAsync("SetPropertyById", Id, "scrollTop", 0);
    }

    private async Task ScrollToBottomAsync()
    {
        var scrollHeight = await JS.InvokeAsync<int>("GetPropertyById", Id, "scrollHeight");
        // Assigning the full scrollHeight to scrollTop works because the browser clamps scrollTop
        // to its maximum, which is the bottom.
        await JS.InvokeVoidAsync("SetPropertyById", Id, "scrollTop", scrollHeight);
    }

    /// <summary>
    /// Clearing the flag on the caption object puts it back into its list on the next render;
    /// nothing happens when no caption is selected.
    /// </summary>
    private void UnselectCaption()
    {
        if (_selectedCaption is not null)
        {
            _selectedCaption.Selected = false;
            _selectedCaption = null;
            StateHasChanged();
        }
    }

    private async Task HandleBottomButtonClickedAsync()
    {
        UnselectCaption();
        await ScrollToBottomAsync();
    }

    /// <summary>
    /// async void because the handler is wrapped in an Action delegate for the event callback, so
    /// exceptions after the first await are not returned to the caller.
    /// </summary>
    private async void HandleCaptionClickedAsync(ContactClosedCaption caption)
    {
        if (EnableSuggestions)
        {
            // Read before UnselectCaption, which would reset the flag when this is the selected
            // caption; clicking the selected caption again unselects it and scrolls to the bottom,
            // while clicking another caption swaps the selection.
            var wasSelected = caption.Selected;
            UnselectCaption();

            if (!wasSelected) // Selected
            {
                caption.Selected = true;
                _selectedCaption = caption;
                // Must be set before ScrollToTopAsync, otherwise the resulting scroll event would
                // immediately unselect the caption.
                _ignoreScroll = true;
                await OnClosedCaptionClicked.InvokeAsync(caption);

                await ScrollToTopAsync(caption);
            }
            else // Unselected
            {
                await ScrollToBottomAsync();
            }
        }
        else
        {
            // With suggestions off the click is only forwarded and no selection state changes.
            await OnClosedCaptionClicked.InvokeAsync(caption);
        }
    }

    /// <summary>
    /// The button is hidden while the suggestions drawer is closed, and its state is recomputed
    /// from the scroll position when the drawer opens.
    /// </summary>
    private async void HandleIdaCaptionSuggestionsDrawerOpenChangedAsync(object? sender, DrawerEventArgs drawerEventArgs)
    {
        if (drawerEventArgs.isOpen)
        {
            await SetShowButtonAsync();
        }
        else
        {
            _showButton = false;
        }

        StateHasChanged();
    }

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IDrawerManager drawerManager { get; set; } = default!;
}
