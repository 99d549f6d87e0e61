/*
 * Renders one titled block of email search hits: a heading, then one MudCard per entry in Results,
 * then a SearchResultPageNavigation pager. Each card shows the sender and a subject line with the
 * received time. It also shows a body preview, plus an attachment marker and a link button when
 * the entry has them. The parent owns the paging state: SelectedPage and TotalPages come in as
 * parameters, and a page chosen in the pager goes back out through SelectedPageChanged instead of
 * being stored here.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search;

public class EmailSearchResults : NowComponent
{
    /// <summary>
    /// Added as a bare attribute with no value to the two wrapper divs, next to their eclipsed-text
    /// and wrapped-text classes, which is how Blazor's CSS isolation matches scoped stylesheet
    /// rules to markup.
    /// </summary>
    private const string CssScope = "b-dqm2ne69ou";

    /// <summary>
    /// Each icon constant holds SVG path markup and is passed unchanged as the Icon parameter of a
    /// MudIcon or MudIconButton.
    /// </summary>
    private const string EmailIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 4l-8 5-8-5V6l8 5 8-5v2z\"/>";

    private const string AttachmentIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M2 12.5C2 9.46 4.46 7 7.5 7H18c2.21 0 4 1.79 4 4s-1.790 4-4 4H9.5C8.12 15 7 13.88 7 12.5S8.12 10 9.5 10H17v2H9.41c-.55 0-.55 1 0 1H18c1.1 0 2-.9 2-2s-.9-2-2-2H7.5C5.57 9 4 10.57 4 12.5S5.57 16 7.5 16H17v2H7.5C4.46 18 2 15.54 2 12.5z\"/>";

    private const string LaunchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";

    [Parameter] public bool IsBusy { get; set; }

    /// <summary>
    /// Starts as an empty instance, so the lock in BuildRenderTree has an object to take before the
    /// parent supplies one.
    /// </summary>
    [Parameter] public SearchResultsDM<EmailSearchResultDM> Results { get; set; } = new();

    [Parameter] public string Title { get; set; } = string.Empty;

    /// <summary>
    /// SelectedPage, SelectedPageChanged and TotalPages are handed unchanged to the pager; this
    /// component keeps no paging state of its own.
    /// </summary>
    [Parameter] public int SelectedPage { get; set; }

    [Parameter] public EventCallback<int> SelectedPageChanged { get; set; }

    [Parameter] public int TotalPages { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff one render against the next;
    /// every card reuses numbers 3 through 53 because they come from the same code inside the loop.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.CloseComponent();

        // The monitor on Results is held only while Entries is enumerated and the card fragments
        // are created. The fragments read item later, when each MudCard renders them, after the
        // lock has been released. Each iteration captures its own item, so every card shows its
        // own entry.
        lock (Results)
        {
            foreach (EmailSearchResultDM item in Results.Entries)
            {
                builder.OpenComponent<MudCard>(3);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(5);
                    card.AddAttribute(6, "CardHeaderAvatar", (RenderFragment)(avatar =>
                    {
                        avatar.OpenComponent<MudIcon>(7);
                        avatar.AddComponentParameter(8, "id", BuildId("icon"));
                        avatar.AddComponentParameter(9, "Icon", EmailIcon);
                        avatar.AddComponentParameter(10, "Class", "mr-2");
                        avatar.AddComponentParameter(11, "Size", Size.Medium);
                        avatar.CloseComponent();
                    }));
                    card.AddAttribute(12, "CardHeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenElement(13, "div");
                        header.AddAttribute(14, "class", "eclipsed-text");
                        header.AddAttribute(15, CssScope);
                        header.OpenComponent<MudText>(16);
                        header.AddComponentParameter(17, "id", BuildId("from"));
                        header.AddComponentParameter(18, "Typo", Typo.subtitle1);
                        header.AddAttribute(19, "ChildContent", (RenderFragment)(from => from.AddContent(20, item.From)));
                        header.CloseComponent();
                        header.CloseElement();
                        // Whitespace text carried over from the markup layout, placed between the
                        // sender block and the subject line.
                        header.AddMarkupContent(21, "\r\n                    ");
                        header.OpenComponent<MudText>(22);
                        header.AddComponentParameter(23, "id", BuildId("subject"));
                        header.AddComponentParameter(24, "Typo", Typo.body2);
                        header.AddAttribute(25, "ChildContent", (RenderFragment)(subject =>
                        {
                            subject.AddContent(26, item.Subject);
                            subject.AddContent(27, " | ");
                            // The received time goes through ToLocalTime before AddContent turns
                            // it into text, so a hit reads as its subject, then " | ", then the
                            // local received time.
                            subject.AddContent(28, item.ReceivedDateTime.ToLocalTime());
                        }));
                        header.CloseComponent();
                        // The marker is added only for entries with attachments and is disabled,
                        // so it signals state without taking clicks.
                        if (item.HasAttachments)
                        {
                            header.OpenComponent<MudIcon>(29);
                            header.AddComponentParameter(30, "id", BuildId("attachment"));
                            header.AddComponentParameter(31, "Icon", AttachmentIcon);
                            header.AddComponentParameter(32, "Class", "mr-2");
                            header.AddComponentParameter(33, "Color", Color.Default);
                            header.AddComponentParameter(34, "Size", Size.Small);
                            header.AddComponentParameter(35, "Disabled", true);
                            header.CloseComponent();
                        }
                    }));
                    card.AddAttribute(36, "CardHeaderActions", (RenderFragment)(actions =>
                    {
                        // A null or empty Url leaves the actions slot empty; otherwise the button
                        // links to Url and opens it in a new browsing context through target
                        // _blank.
                        if (!string.IsNullOrEmpty(item.Url))
                        {
                            actions.OpenComponent<MudIconButton>(37);
                            actions.AddComponentParameter(38, "id", BuildId("launchBtn"));
                            actions.AddComponentParameter(39, "Icon", LaunchIcon);
                            actions.AddComponentParameter(40, "Color", Color.Default);
                            actions.AddComponentParameter(41, "Href", item.Url);
                            actions.AddComponentParameter(42, "Target", "_blank");
                            actions.CloseComponent();
                        }
                    }));
                    card.CloseComponent();
                    card.AddMarkupContent(43, "\r\n            ");
                    card.OpenComponent<MudCardContent>(44);
                    card.AddAttribute(45, "ChildContent", (RenderFragment)(body =>
                    {
                        body.OpenElement(46, "div");
                        body.AddAttribute(47, "class", "wrapped-text");
                        body.AddAttribute(48, CssScope);
                        body.OpenComponent<MudText>(49);
                        body.AddComponentParameter(50, "id", BuildId("preview"));
                        body.AddComponentParameter(51, "Typo", Typo.body1);
                        body.AddAttribute(52, "ChildContent", (RenderFragment)(preview => preview.AddContent(53, item.BodyPreview)));
                        body.CloseComponent();
                        body.CloseElement();
                    }));
                    card.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        builder.OpenComponent<SearchResultPageNavigation>(54);
        builder.AddComponentParameter(55, "IsBusy", IsBusy);
        builder.AddComponentParameter(56, "SelectedPage", SelectedPage);
        // Wraps the parent's callback with this component as receiver, so a page picked in the
        // pager is reported straight to the parent.
        builder.AddComponentParameter(57, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, SelectedPageChanged));
        builder.AddComponentParameter(58, "TotalPages", TotalPages);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("search", "emailResults");
    }
}
