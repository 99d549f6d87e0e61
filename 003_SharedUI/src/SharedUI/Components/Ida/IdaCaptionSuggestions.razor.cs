using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;
using Selrodex.UnifiedClient.SharedUI.Components.Chat;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

/// <summary>
/// Component that encapsulates the IDA caption suggestions display functionality.
/// </summary>
public class IdaCaptionSuggestions : ChatComponentBase, IDisposable
{
    private const string CloseIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    private const string MenuIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

    private static int idCounter { get; set; }
    
    /// <summary>
    /// Gets and sets the Boolean flag determining whether or not to show a close control button.
    /// </summary>
    [Parameter]
    public bool ShowCloseButton { get; set; }
    
    /// <summary>
    /// Gets and sets the actual event handler for the close button being clicked.  If not provided, the button
    /// is not rendered.
    /// </summary>
    [Parameter]
    public Action? OnCloseButtonClicked { get; set; }
    
    /// <summary>
    /// Gets and sets the Boolean flag determining whether or not to show a menu button.
    /// </summary>
    [Parameter]
    public bool ShowMenuButton { get; set; }

    /// <summary>
    /// Gets and sets the actual event handler for the menu button being clicked.  If not provided, the button
    /// is not rendered.
    /// </summary>
    [Parameter]
    public Action? OnMenuButtonClicked { get; set; }

    /// <summary>
    /// JavaScript interop.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Drawer manager.
    /// </summary>
    [Inject]
    private IDrawerManager drawerManager { get; set; } = null!;
    
    /// <summary>
    /// IDA caption suggestions view model from which we get data for this view/component.
    /// </summary>
    [Inject]
    private IIdaCaptionSuggestionsViewModel suggestionsViewModel { get; set; } = null!;
    
    // Blazor requires a unique identifier
    private readonly string _id = $"idaCaptionSuggestionsPaper{++idCounter}";
    private string _captionsHeight;
    private int _lastTop;
    
    public IdaCaptionSuggestions()
    {
        _captionsHeight = "none";
        _lastTop = -999;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (suggestionsViewModel.IsSuggestionsEnabled)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 0);
            builder.AddComponentParameter(2, "Style", "max-height:63%;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildSuggestionsContent);
            builder.CloseComponent();
        }

        builder.OpenComponent<ClosedCaptionsContainer>(59);
        builder.AddComponentParameter(60, "Id", _id);
        builder.AddComponentParameter(61, "Class", "my-4 ml-4");
        builder.AddComponentParameter(62, "PartialCaptions", suggestionsViewModel.PartialCaptions);
        builder.AddComponentParameter(63, "Height", _captionsHeight);
        builder.AddComponentParameter(64, "FinalCaptions", suggestionsViewModel.FinalCaptions);
        builder.AddComponentParameter(65, "OnClosedCaptionClicked",
            EventCallback.Factory.Create<ContactClosedCaption>(this, HandleClosedCaptionClicked));
        builder.AddComponentParameter(66, "EnableSuggestions", suggestionsViewModel.IsSuggestionsEnabled);
        builder.AddComponentParameter(67, "ClosedCaptionsTranslationActive",
            suggestionsViewModel.IsClosedCaptionsTranslationActive);
        builder.CloseComponent();
    }

    private void BuildSuggestionsContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(4);
        builder.AddComponentParameter(5, "Row", true);
        builder.AddComponentParameter(6, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildHeaderContent);
        builder.CloseComponent();

        if (suggestionsViewModel.SuggestedResponses.Any())
        {
            builder.OpenComponent<MudPaper>(29);
            builder.AddComponentParameter(30, "Class", "overflow-auto");
            builder.AddComponentParameter(31, "Elevation", 0);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<IdaSuggestionsList>(33);
                paperBuilder.AddComponentParameter(34, "SuggestedResponses", suggestionsViewModel.SuggestedResponses);
                paperBuilder.AddComponentParameter(35, "MoreLessChanged",
                    EventCallback.Factory.Create<bool>(this, HandleMoreLessChangedAsync));
                paperBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudStack>(36);
            builder.AddComponentParameter(37, "Row", true);
            builder.AddComponentParameter(38, "Spacing", 2);
            builder.AddComponentParameter(39, "Class", "m-2");
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(hintBuilder =>
            {
                hintBuilder.OpenComponent<MudSpacer>(41);
                hintBuilder.CloseComponent();

                hintBuilder.OpenComponent<MudText>(43);
                hintBuilder.AddComponentParameter(44, "Typo", Typo.body2);
                hintBuilder.AddAttribute(45, "ChildContent",
                    (RenderFragment)(textBuilder => textBuilder.AddContent(46, Strings.SelectIda)));
                hintBuilder.CloseComponent();

                hintBuilder.OpenComponent<MudImage>(48);
                hintBuilder.AddComponentParameter(49, "Src",
                    "_content/Selrodex.UnifiedClient.SharedUI/images/IdaGrayIcon.svg");
                hintBuilder.AddComponentParameter(50, "Width", (int?)28);
                hintBuilder.AddComponentParameter(51, "Height", (int?)20);
                hintBuilder.CloseComponent();

                hintBuilder.OpenComponent<MudText>(53);
                hintBuilder.AddComponentParameter(54, "Typo", Typo.body2);
                hintBuilder.AddAttribute(55, "ChildContent",
                    (RenderFragment)(textBuilder => textBuilder.AddContent(56, Strings.ForSuggestions)));
                hintBuilder.CloseComponent();

                hintBuilder.OpenComponent<MudSpacer>(58);
                hintBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void BuildHeaderContent(RenderTreeBuilder builder)
    {
        if (ShowCloseButton)
        {
            builder.OpenComponent<MudStack>(8);
            builder.AddComponentParameter(9, "Row", true);
            builder.AddComponentParameter(10, "Spacing", 2);
            builder.AddComponentParameter(11, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(12, "Class", "my-2");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(closeBuilder =>
            {
                closeBuilder.OpenComponent<MudIconButton>(14);
                closeBuilder.AddComponentParameter(15, "Icon", CloseIcon);
                closeBuilder.AddComponentParameter(16, "Color", Color.Dark);
                closeBuilder.AddComponentParameter(17, "Class", "ml-1");
                closeBuilder.AddComponentParameter(18, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, (Action)(() => OnCloseButtonClicked?.Invoke())));
                closeBuilder.CloseComponent();

                closeBuilder.OpenComponent<MudText>(20);
                closeBuilder.AddComponentParameter(21, "Typo", Typo.h6);
                closeBuilder.AddAttribute(22, "ChildContent",
                    (RenderFragment)(textBuilder => textBuilder.AddContent(23, Strings.Captions)));
                closeBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        if (ShowMenuButton)
        {
            builder.OpenComponent<MudIconButton>(24);
            builder.AddComponentParameter(25, "Class", "m-2");
            builder.AddComponentParameter(26, "Size", Size.Medium);
            builder.AddComponentParameter(27, "Icon", MenuIcon);
            builder.AddComponentParameter(28, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, (Action)(() => OnMenuButtonClicked?.Invoke())));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        
        InitializeTracking("ida", "captionSuggestions");
        SetBindingContext(suggestionsViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await SetHeightAsync();
    }

    private async Task HandleClosedCaptionClicked(ContactClosedCaption caption)
    {
        if (suggestionsViewModel.IsSuggestionsEnabled)
        {
            await suggestionsViewModel.GetSuggestionCommand.ExecuteAsync(caption);
        }
    }

    private async Task HandleMoreLessChangedAsync(bool showingMore)
    {
        await SetHeightAsync();
    }

    // Sets the height for the captions container so it will completely take up any area not occupied
    // by the elements above it (with respect to their display heights).  The javascript call results 
    // in the distance from the screen top to the bottom of the element for the provided Id, and can
    // therefore be subtracted from the screen height to calculate the correct height for the element
    // to use.  Without this, the number of captions rendered will vary based on the display content
    // above the captions container itself (represented by whether or not suggestions are available).
    private async Task SetHeightAsync()
    {
        var top = await JS.InvokeAsync<int>("GetTopOfElementById", _id);
        if (top != _lastTop)
        {
            _lastTop = top;
            _captionsHeight = $"calc(100dvh - {top}px)";
            StateHasChanged();
        }
    }
}
