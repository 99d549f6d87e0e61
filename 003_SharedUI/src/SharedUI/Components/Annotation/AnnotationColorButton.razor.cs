/*
 * Renders a round color swatch for annotation color picking, built directly with RenderTreeBuilder
 * instead of markup. The parent supplies the color, the element id and whether it is selected. A
 * click on the outer wrapper passes the color back through OnColorSelected, and the parent then
 * sets IsSelected. A selected swatch gets a cyan border, and any other swatch gets a white one.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Annotation;

public class AnnotationColorButton : NowComponent
{

    [Parameter, EditorRequired]
    public Color Color { get; set; }

    //instead of binding isSelected do this so we dont have to tell the parent component to rebuild every time a color is selected
    [Parameter, EditorRequired]
    public bool IsSelected { get; set; }

    [Parameter, EditorRequired]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Both border colors are converted to CSS color strings once and shared by every instance.
    /// </summary>
    private static readonly string BorderColor = ColorTranslator.ToHtml(Color.White);
    private static readonly string SelectedBorderColor = ColorTranslator.ToHtml(Color.Cyan);

    [Parameter, EditorRequired]
    public EventCallback<Color> OnColorSelected { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 5 must stay unique constants so the renderer can match frames
        // between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "cursor:pointer;padding:4px");
        Func<Task> onClick = async () => await SelectColorAsync(Color);
        // The handler sits on the padded outer div, so the 4px ring around the swatch is clickable
        // too.
        builder.AddAttribute(2, "onclick", onClick);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", Id);
        builder.AddAttribute(5, "style", ColorButtonStyle(Color));
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("annotation", "color-button");
    }

    private string ColorButtonStyle(Color color)
    {

        // Selection changes only the border, while the background always shows the swatch's own
        // color.
        var borderColor = IsSelected ? SelectedBorderColor : BorderColor;
        return $@"padding:10px;border-radius:50%;border:2px solid {borderColor};background-color:{ColorTranslator.ToHtml(color)}";

    }

    async Task SelectColorAsync(Color color)
    {
        // Clicks do nothing when the parent has bound no callback.
        if (OnColorSelected.HasDelegate)
        {
            await OnColorSelected.InvokeAsync(color);
        }
    }
}
