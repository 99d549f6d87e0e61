/*
 * Renders one caption entry: an avatar for the speaker, the caption's display name with a
 * suggestion icon, and then either a buffering indicator or the caption text. All content comes
 * from the ContactClosedCaption parameter. EnableSuggestions controls three linked behaviours: the
 * pointer cursor class, whether the icon is visible, and whether a click is passed to the parent
 * through OnClicked. The Selected flag on the caption decides which of the two SVG icon strings is
 * shown.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class ClosedCaptionComponent : NowComponent
{
    /// <summary>
    /// Inline SVG markup passed to MudIcon when the caption's Selected flag is true.
    /// </summary>
    private const string SelectedSuggestionIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<path d=\"M9.70088 14.8973L5.49023 19.9994V14.3653C5.49023 13.8469 5.90456 13.4268 6.41576 13.4268H8.77579C9.287 13.4268 9.70132 13.8469 9.70132 14.3653V14.8973H9.70088Z\" fill=\"#2369F5\"/>\r\n<path d=\"M13.9122 10.3346C13.9122 11.1886 13.2359 11.8811 12.4018 11.8811C11.8841 11.8811 10.8512 11.8756 10.8512 11.8756L10.8496 8.7948C10.8496 8.7948 11.5677 8.78809 12.4018 8.78809C13.2359 8.78809 13.9122 9.48055 13.9122 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M15.0605 10.3346C15.0605 9.48055 15.8214 8.78809 16.7597 8.78809C17.3421 8.78809 18.5041 8.79354 18.5041 8.79354L18.506 11.8744C18.506 11.8744 17.6981 11.8811 16.7597 11.8811C15.8214 11.8811 15.0605 11.1886 15.0605 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M8.09785 8.78809H7.4765C6.59094 8.78809 5.87305 9.48048 5.87305 10.3346C5.87305 11.1887 6.59094 11.8811 7.4765 11.8811H8.09785C8.98342 11.8811 9.70131 11.1887 9.70131 10.3346C9.70131 9.48048 8.98342 8.78809 8.09785 8.78809Z\" fill=\"#2369F5\"/>\r\n<path d=\"M16.8293 3H7.17021C3.21003 3 0 6.24235 0 10.2414C0 13.669 2.35781 16.5399 5.52472 17.2909V14.6888C3.74152 14.0139 2.46912 12.2747 2.46912 10.241C2.46912 7.62291 4.57834 5.49275 7.17065 5.49275H16.8298C19.4221 5.49275 21.5313 7.62291 21.5313 10.241C21.5313 12.859 19.4221 14.9892 16.8298 14.9892H16.6859V17.4828H16.8298C20.79 17.4828 24 14.2405 24 10.2414C24 6.24191 20.7895 3 16.8298 3H16.8293Z\" fill=\"#2369F5\"/>\r\n<path d=\"M9.67284 14.9893V14.9924L7.60938 17.4824H16.6847L16.928 14.9893H9.67284Z\" fill=\"url(#paint0_linear_881_82890)\"/>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82890\" x1=\"10.3535\" y1=\"14.3019\" x2=\"15.1406\" y2=\"19.0419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-color=\"#2369F5\" stop-opacity=\"0\"/>\r\n<stop offset=\"0.06\" stop-color=\"#2369F5\" stop-opacity=\"0.16\"/>\r\n<stop offset=\"0.17\" stop-color=\"#2369F5\" stop-opacity=\"0.41\"/>\r\n<stop offset=\"0.28\" stop-color=\"#2369F5\" stop-opacity=\"0.62\"/>\r\n<stop offset=\"0.38\" stop-color=\"#2369F5\" stop-opacity=\"0.79\"/>\r\n<stop offset=\"0.46\" stop-color=\"#2369F5\" stop-opacity=\"0.9\"/>\r\n<stop offset=\"0.54\" stop-color=\"#2369F5\" stop-opacity=\"0.97\"/>\r\n<stop offset=\"0.6\" stop-color=\"#2369F5\"/>\r\n</linearGradient>\r\n</defs>\r\n</svg>";

    /// <summary>
    /// Inline SVG markup passed to MudIcon when the caption is not selected.
    /// </summary>
    private const string SuggestionIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<g clip-path=\"url(#clip0_881_82952)\">\r\n<path d=\"M9.67281 15.493L5.52344 20.5003V14.9709C5.52344 14.4622 5.93173 14.0498 6.4355 14.0498H8.76119C9.26495 14.0498 9.67325 14.4622 9.67325 14.9709V15.493H9.67281Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M13.9964 10.7409C13.9964 11.6451 13.2705 12.3783 12.3752 12.3783C11.8195 12.3783 10.7107 12.3725 10.7107 12.3725L10.709 9.11063C10.709 9.11063 11.4798 9.10352 12.3752 9.10352C13.2705 9.10352 13.9964 9.83668 13.9964 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M15.041 10.7409C15.041 9.83668 15.767 9.10352 16.6623 9.10352C17.218 9.10352 18.3267 9.10929 18.3267 9.10929L18.3285 12.3712C18.3285 12.3712 17.5577 12.3783 16.6623 12.3783C15.767 12.3783 15.041 11.6451 15.041 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M7.95342 9.11328H7.32822C6.43718 9.11328 5.71484 9.84279 5.71484 10.7427C5.71484 11.6426 6.43718 12.3721 7.32822 12.3721H7.95342C8.84446 12.3721 9.5668 11.6426 9.5668 10.7427C9.5668 9.84279 8.84446 9.11328 7.95342 9.11328Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M16.8293 3.5H7.17021C3.21003 3.5 0 6.74235 0 10.7414C0 14.1691 2.35781 17.0399 5.52472 17.7909V15.1888C3.74152 14.5139 2.46912 12.7747 2.46912 10.741C2.46912 8.12292 4.57834 5.99275 7.17065 5.99275H16.8298C19.4221 5.99275 21.5313 8.12292 21.5313 10.741C21.5313 13.359 19.4221 15.4892 16.8298 15.4892H16.6859V17.9828H16.8298C20.79 17.9828 24 14.7405 24 10.7414C24 6.74191 20.7895 3.5 16.8298 3.5H16.8293Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M9.67284 15.4893V15.4924L7.60938 17.9825H16.6847V15.4893H9.67284Z\" fill=\"url(#paint0_linear_881_82952)\"/>\r\n</g>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82952\" x1=\"10.3535\" y1=\"14.8019\" x2=\"15.1406\" y2=\"19.5419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-opacity=\"0\"/>\r\n<stop offset=\"0.1\" stop-opacity=\"0.25\"/>\r\n<stop offset=\"0.25\" stop-opacity=\"0.58\"/>\r\n<stop offset=\"0.39\" stop-opacity=\"0.6\"/>\r\n</linearGradient>\r\n<clipPath id=\"clip0_881_82952\">\r\n<rect width=\"24\" height=\"24\" fill=\"white\"/>\r\n</clipPath>\r\n</defs>\r\n</svg>";

    /// <summary>
    /// Receives the whole caption when the entry is clicked, but only while EnableSuggestions is
    /// true.
    /// </summary>
    [Parameter] public EventCallback<ContactClosedCaption> OnClicked { get; set; }
    /// <summary>
    /// Controls the pointer cursor, the icon's visibility and whether clicks go to OnClicked. When
    /// false, the entry is display-only.
    /// </summary>
    [Parameter] public bool EnableSuggestions { get; set; }
    /// <summary>
    /// Starts as a new instance, so the render code can read Id, Contact and ClosedCaption before
    /// the parent sets a value. Its nested ClosedCaption is still read for DisplayName and Text.
    /// </summary>
    [Parameter] public ContactClosedCaption ContactClosedCaption { get; set; } = new();
    /// <summary>
    /// When true, a ClosedCaptionBuffering indicator takes the place of the caption text.
    /// </summary>
    [Parameter] public bool ShowBuffering { get; set; } 

    /// <summary>
    /// Adds the pointer cursor only when clicks do something. For example, true gives "d-flex gap-2
    /// cursor-pointer".
    /// </summary>
    private string _divClass => "d-flex gap-2" + (EnableSuggestions ? " cursor-pointer" : "");
    /// <summary>
    /// Hides the suggestion icon with inline CSS instead of leaving it out of the tree, so the icon
    /// component stays in place whether or not suggestions are enabled.
    /// </summary>
    private string _buttonStyle
    {
        get
        {
            if (!EnableSuggestions)
            {
                return "display: none;";
            }
            return "";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Adds a style block that makes the title text bold through the caption-title class, which
        // is used on the display name below.
        builder.AddMarkupContent(0, "<style>\r\n    .caption-title {\r\n        font-weight: bold;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenElement(1, "div");
        // Each entry's div id is the caption's Id, which distinguishes entries in the page.
        builder.AddAttribute(2, "id", ContactClosedCaption.Id);
        builder.AddAttribute(3, "class", _divClass);
        // The click handler is always attached. HandleClickEvent checks EnableSuggestions itself,
        // so a disabled entry still receives the event but ignores it.
        builder.AddAttribute<MouseEventArgs>(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickEvent));
        builder.OpenComponent<NOWAvatar>(5);
        builder.AddComponentParameter(6, "Contact", ContactClosedCaption.Contact);
        // The display name is given as the avatar placeholder, presumably for when the contact has
        // no picture.
        builder.AddComponentParameter(7, "Placeholder", ContactClosedCaption.ClosedCaption.DisplayName);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex flex-column");
        builder.AddAttribute(11, "style", "width:100%;");
        // A row with space-between alignment puts the name on the left and the icon on the right.
        builder.OpenComponent<MudStack>(12);
        builder.AddComponentParameter(13, "Row", true);
        builder.AddComponentParameter(14, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(15, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudText>(17);
            stackBuilder.AddComponentParameter(18, "Typo", Typo.caption);
            stackBuilder.AddComponentParameter(19, "Color", MudBlazor.Color.Info);
            stackBuilder.AddComponentParameter(20, "Class", "caption-title");
            stackBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(22, ContactClosedCaption.ClosedCaption.DisplayName);
            }));
            stackBuilder.CloseComponent();
            stackBuilder.AddMarkupContent(23, "\r\n            ");
            stackBuilder.OpenComponent<MudIcon>(24);
            // The icon is chosen on every render, so a change to Selected shows up at the next
            // re-render.
            stackBuilder.AddComponentParameter(25, "Icon", ContactClosedCaption.Selected ? SelectedSuggestionIcon : SuggestionIcon);
            stackBuilder.AddComponentParameter(26, "Class", "mr-2");
            stackBuilder.AddComponentParameter(27, "Style", _buttonStyle);
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        // Buffering and text are mutually exclusive, and they use different sequence numbers so
        // the renderer treats them as separate frames.
        if (ShowBuffering)
        {
            builder.OpenComponent<ClosedCaptionBuffering>(28);
            builder.AddComponentParameter(29, "TextColor", "black");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudText>(30);
            builder.AddComponentParameter(31, "Typo", Typo.body1);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(33, ContactClosedCaption.ClosedCaption.Text);
            }));
            builder.CloseComponent();
        }
        // Closes the inner column div first and then the outer flex row div, in the reverse order
        // they were opened.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Sets up tracking under call/captions/closedCaption. This component sets no binding context
    /// because all its data comes from parameters.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("call", "captions", "closedCaption");
    }
    
    /// <summary>
    /// Passes the caption up only when suggestions are enabled. Otherwise the click does nothing.
    /// </summary>
    private async Task HandleClickEvent()
    {
        if (EnableSuggestions)
        {
            await OnClicked.InvokeAsync(ContactClosedCaption);
        }
    }
}
