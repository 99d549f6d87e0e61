/*
 * Renders a block of markdown that starts clamped, with a "more" label next to it whose visibility
 * and expand/collapse behaviour are handled by a JavaScript module. Each time Text changes,
 * OnParametersSetAsync resets the layout, hides the label and passes the element ids, MoreText and
 * the clamp class to the module. The render that follows asks the module whether the label should
 * show. Clicking the label flips the stack between row and column, has the module toggle the text,
 * and reports the new state through MoreLessChanged. Links in the markdown are rewritten and
 * launched through the injected chat link service.
 */
using Markdig.Syntax.Inlines;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.SharedUI.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class ExpandableMarkdown : NowComponent
{
    private const string Bold = "font-weight:bold;";
    private const string Hide = "display: none;";
    /// <summary>
    /// The div built in BuildRenderTree also writes this class name into its markup, so the two
    /// must stay identical for the JS calls that receive Clamped to match the element.
    /// </summary>
    private const string Clamped = "expandable-markdown-clamped";
    private const string JsPath = "./_content/Selrodex.UnifiedClient.SharedUI/Shared/ExpandableMarkdown.razor.js";

    private string? _lastText;
    private bool _needRender;
    private bool _stackRow;
    /// <summary>
    /// Set once in OnInitialized from the shared counter, so every instance gets its own DOM ids
    /// for the JS calls.
    /// </summary>
    private string _buttonId = null!;
    private string _buttonStyle = null!;
    private string _divId = null!;
    private Color _textColor;   // Color to use if not specified in a component-level setting
    private IJSObjectReference? _jsModule;
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? MoreText { get; set; }
    [Parameter] public string? LessText { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public Typo Typo { get; set; }
    [Parameter] public Color? Color { get; set; }   // Non-requested as in some cases, we want to base our initial color off of the clickability of the button
    [Parameter] public Action? OnClicked { get; set; }
    [Parameter] public EventCallback<bool> MoreLessChanged { get; set; }

    [Inject] private IChatLink chatLink { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Shared by all instances of this class; the post-increment in OnInitialized gives the first
    /// instance id 0.
    /// </summary>
    private static int idCounter { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "expandable-markdown");
        builder.OpenComponent<MudStack>(2);
        builder.AddComponentParameter(3, "Row", _stackRow);
        builder.AddComponentParameter(4, "Spacing", 0);
        builder.AddComponentParameter(5, "AlignItems", AlignItems.End);
        builder.AddComponentParameter(6, "Class", Class);
        builder.AddComponentParameter(7, "Style", Style);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenElement(9, "div");
            stackBuilder.AddAttribute(10, "id", _divId);
            stackBuilder.AddAttribute(11, "class", "cursor-pointer expandable-markdown-clamped");
            stackBuilder.AddAttribute(12, "style", "overflow-wrap:anywhere;");
            // Clicks on the markdown body only raise OnClicked; expanding and collapsing happens
            // only through the label below.
            stackBuilder.AddAttribute(13, "onclick", OnClicked);
            stackBuilder.OpenComponent<MudMarkdown>(14);
            stackBuilder.AddComponentParameter(15, "Value", Text);
            stackBuilder.AddComponentParameter(16, "ParagraphTypo", Typo);
            stackBuilder.AddComponentParameter(17, "TextColor", _textColor);
            // Every link URL is passed through TransformUrl before rendering, and a clicked link
            // is opened with LaunchUrlAsync(url, true) rather than by the browser.
            stackBuilder.AddComponentParameter(18, "OverrideLinkUrl", new Func<LinkInline, string>(url => chatLink.TransformUrl(url)));
            stackBuilder.AddComponentParameter(19, "LinkCommand", (ICommand)new AsyncRelayCommand<string>(url => chatLink.LaunchUrlAsync(url, true)));
            stackBuilder.CloseComponent();
            stackBuilder.CloseElement();

            stackBuilder.OpenComponent<MudText>(20);
            stackBuilder.AddComponentParameter(21, "id", _buttonId);
            stackBuilder.AddComponentParameter(22, "Class", "cursor-pointer expandable-markdown-button ml-3");
            stackBuilder.AddComponentParameter(23, "style", _buttonStyle);
            stackBuilder.AddComponentParameter(24, "Align", Align.End);
            stackBuilder.AddComponentParameter(25, "Typo", MudBlazor.Typo.body2);
            stackBuilder.AddComponentParameter(26, "Color", _textColor);
            // The label's click handler is the toggle, so the markdown body and the label stay
            // separate click targets.
            stackBuilder.AddComponentParameter(27, "onclick", new Func<Task>(ToggleMoreLessAsync));
            stackBuilder.AddComponentParameter(28, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(29, MoreText)));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", "expandableMarkdown");
        // With three instances, the ids end in 0, 1 and 2, e.g. expandable-markdown-div-0 and
        // expandable-markdown-button-0.
        int id = idCounter++;
        _divId = $"expandable-markdown-div-{id}";
        _buttonId = $"expandable-markdown-button-{id}";
    }

    protected override async Task OnParametersSetAsync()
    {
        // Initialize the control after all the user-provided parameters have been set
        if (Text != _lastText)
        {
            _lastText = Text;
            // Example: with Color unset and OnClicked given the text is Primary; with neither it
            // is Default; an explicit Color always wins.
            _textColor = Color ?? (OnClicked != null ? MudBlazor.Color.Primary : MudBlazor.Color.Default);
            // The label stays hidden until the after-render check decides it is needed.
            _buttonStyle = Bold + Hide;
            _stackRow = true;
            _needRender = true;
            // The module import happens here, on the first need, and is then reused by the other
            // helpers.
            await InitializeExpandableMarkdownAsync();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on the first render and on the render after each Text change, so the check measures
        // content that is already in the DOM.
        if (firstRender || _needRender)
        {
            _needRender = false;
            bool show = await ConfigureExpandableMarkdownAsync();
            // Example: when the module returns false the style is "font-weight:bold;display:
            // none;"; when it returns true only the bold part remains. The new value takes effect
            // on the next render.
            _buttonStyle = Bold + (show ? "" : Hide);
        }
    }

    private async Task InitializeExpandableMarkdownAsync()
    {
        _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", JsPath);
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("initializeExpandableMarkdown", _divId, _buttonId, MoreText, Clamped);
        }
    }

    private async Task<bool> ConfigureExpandableMarkdownAsync()
    {
        bool show = false;
        _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", JsPath);
        if (_jsModule != null)
        {
            // Any failure to load the module leaves show false, so the label stays hidden.
            show = await _jsModule.InvokeAsync<bool>("configureExpandableMarkdown", _divId, _buttonId);
        }
        return show;
    }

    public async Task ToggleMoreLessAsync()
    {
        // _jsModule could be null if the user is spam clicking
        if (_jsModule != null)
        {
            // After a Text change _stackRow is true, so the first click makes it false and
            // MoreLessChanged receives true; a second click sends false.
            _stackRow = !_stackRow;
            await _jsModule.InvokeVoidAsync("toggleExpandableMarkdown", _divId, _buttonId, MoreText, LessText, Clamped);
            await MoreLessChanged.InvokeAsync(!_stackRow);
        }
    }
}
