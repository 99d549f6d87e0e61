/*
 * Renders plain text clamped to between one and five lines, with a "more" label whose visibility
 * and toggling are handled by a JavaScript module. When Text changes, OnParametersSetAsync
 * computes the line-clamp class, hides the label, restores the row layout and passes the ids,
 * MoreText and class to the module. The render that follows asks the module whether the label
 * should show. Clicking the label flips the stack orientation and has the module swap between
 * MoreText and LessText and the clamp class. Alignment and text style depend on ShowWhiteSpace and
 * on the current orientation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.SharedUI.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class ExpandableText : NowComponent
{
    private const string Bold = "font-weight:bold;";
    private const string Hide = "display: none;";
    private const string JsPath = "./_content/Selrodex.UnifiedClient.SharedUI/Shared/ExpandableText.razor.js";

    private string? _lastText;
    private bool _needRender;
    private bool _stackRow;
    private string _textId = null!;
    private string _textClass = null!;
    private Color _textColor;   // Color to use if not specified in the MudText component-level setting
    private string _buttonId = null!;
    private string _buttonStyle = null!;
    private IJSObjectReference? _jsModule;

    [Parameter] public string? Text { get; set; }
    [Parameter] public int NumCollapsedLines { get; set; }
    [Parameter] public string? MoreText { get; set; }
    [Parameter] public string? LessText { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public Typo Typo { get; set; }
    [Parameter] public Color? Color { get; set; }
    [Parameter] public bool ShowWhiteSpace { get; set; }
    /// <summary>
    /// With ShowWhiteSpace set, line breaks and spaces in Text are kept and the text grows to fill
    /// the row; otherwise only the word-breaking rules apply.
    /// </summary>
    string _textStyle =>
        $"word-break:break-word;overflow-wrap:anywhere;{(ShowWhiteSpace ? "white-space:break-spaces;flex-grow:1" : string.Empty)}";

    /// <summary>
    /// Null leaves MudStack's default alignment in place; this happens only while expanded, since
    /// _stackRow is false only after a toggle.
    /// </summary>
    AlignItems? _stackAlignment
    {
        get
        {
            // We might not want end alignment if show full text with long text spanning multiple lines and we are showing the whitespace.
            // This is to prevent the scenario in which the show link gets exactly positioned in between the lines
            if (ShowWhiteSpace && !_stackRow) return null;
            return AlignItems.End;
        }
    }

    [Inject] private IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Separate from ExpandableMarkdown's counter; the pre-increment in OnInitialized means ids
    /// here start at 1.
    /// </summary>
    private static int idCounter { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "expandable-text");
        builder.OpenComponent<MudStack>(2);
        builder.AddComponentParameter(3, "Row", _stackRow);
        builder.AddComponentParameter(4, "Spacing", 0);
        builder.AddComponentParameter(5, "AlignItems", _stackAlignment);
        builder.AddComponentParameter(6, "Class", Class);
        builder.AddComponentParameter(7, "Style", Style);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudText>(9);
            stackBuilder.AddComponentParameter(10, "id", _textId);
            stackBuilder.AddComponentParameter(11, "Class", _textClass);
            stackBuilder.AddComponentParameter(12, "Style", _textStyle);
            stackBuilder.AddComponentParameter(13, "Typo", Typo);
            stackBuilder.AddComponentParameter(14, "Color", _textColor);
            stackBuilder.AddComponentParameter(15, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(16, Text)));
            stackBuilder.CloseComponent();

            stackBuilder.OpenElement(17, "div");
            // Clicks on the label do not bubble to handlers on enclosing elements, so a clickable
            // parent is not triggered when the user expands or collapses the text.
            stackBuilder.AddEventStopPropagationAttribute(18, "onclick", true);
            stackBuilder.OpenComponent<MudText>(19);
            stackBuilder.AddComponentParameter(20, "id", _buttonId);
            stackBuilder.AddComponentParameter(21, "Class", "cursor-pointer");
            stackBuilder.AddComponentParameter(22, "style", _buttonStyle);
            stackBuilder.AddComponentParameter(23, "Align", Align.End);
            stackBuilder.AddComponentParameter(24, "Typo", MudBlazor.Typo.body2);
            stackBuilder.AddComponentParameter(25, "Color", _textColor);
            // Only the label toggles; the text itself has no click handler.
            stackBuilder.AddComponentParameter(26, "onclick", new Func<Task>(HandleClick));
            stackBuilder.AddComponentParameter(27, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(28, MoreText)));
            stackBuilder.CloseComponent();
            stackBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", "expandableText");
        // Example: the first instance gets expandable-text-content-1 and expandable-text-button-1.
        int id = ++idCounter;
        _textId = $"expandable-text-content-{id}";
        _buttonId = $"expandable-text-button-{id}";
    }

    protected override async Task OnParametersSetAsync()
    {
        // Initialize the control after all the user-provided parameters have been set
        if (Text != _lastText)
        {
            _lastText = Text;
            // Clamps to the range 1 to 5: 0 or a negative value gives 1, 8 gives 5, and 3 stays 3.
            int textLines = NumCollapsedLines < 1 ? 1 : NumCollapsedLines > 5 ? 5 : NumCollapsedLines;
            // Example: NumCollapsedLines of 3 produces "expandable-text-3", which is also sent to
            // the module as the clamp class.
            _textClass = $"expandable-text-{textLines}";   // See the css for class definition
            // Unlike ExpandableMarkdown, there is no click-dependent default: an unset Color
            // always falls back to Default.
            _textColor = Color ?? MudBlazor.Color.Default;
            // The label is hidden until the after-render check shows it is needed.
            _buttonStyle = Bold + Hide;
            _stackRow = true;
            _needRender = true;
            await InitializeExpandableTextAsync();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on the first render and on the render after each Text change, once the new text is
        // in the DOM.
        if (firstRender || _needRender)
        {
            _needRender = false;
            bool show = await ConfigureExpandableTextAsync();
            // show false keeps display:none on the label; true leaves only the bold style, applied
            // on the next render.
            _buttonStyle = Bold + (show ? "" : Hide);
        }
    }

    private async Task InitializeExpandableTextAsync()
    {
        _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", JsPath);
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("initializeExpandableText", _textId, _buttonId, MoreText, _textClass);
        }
    }

    private async Task<bool> ConfigureExpandableTextAsync()
    {
        bool show = false;
        _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", JsPath);
        if (_jsModule != null)
        {
            // If the module failed to load, show stays false and the label remains hidden.
            show = await _jsModule.InvokeAsync<bool>("configureExpandableText", _textId, _buttonId);
        }
        return show;
    }

    private async Task HandleClick()
    {
        // Clicks before the module has loaded are ignored, so layout and the JS state cannot drift
        // apart.
        if (_jsModule != null)
        {
            // The flip happens before the JS call so that the next render uses the new orientation
            // and the alignment that goes with it.
            _stackRow = !_stackRow;
            await _jsModule.InvokeVoidAsync("toggleExpandableText", _textId, _buttonId, MoreText, LessText, _textClass);
        }
    }
}
