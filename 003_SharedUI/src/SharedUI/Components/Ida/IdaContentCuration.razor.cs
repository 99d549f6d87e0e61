/*
 * Renders a curation page with a search box, a source selector, document-type chips and a
 * server-paged grid of documents, all bound to an injected view model. User input is written
 * straight into view model properties (Search, IndexId, ExcludedDocumentTypes). When the view
 * model reports a change to Documents, the grid reloads through ReloadDataAsync, which writes sort
 * order, page and page size back to the view model and returns its current Documents and
 * TotalCount. Each row can flip between included and excluded through a button or a menu item that
 * runs DocumentStateCommand. The Documents callback registered in OnInitialized is removed in
 * Dispose, so the two must stay paired.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Ida.Dialogs;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

/// <summary>
/// Component for configuring IDA content settings.
/// </summary>
[Authorize(Policy = "Ida", Roles = "CURATOR")]
public class IdaContentCuration : NowComponent, IDisposable
{
    /// <summary>
    /// SVG markup shown for rows whose state is Included, passed as the Icon or StartIcon of state
    /// buttons; in the row menu it marks the include action instead, because GetMenuStateIcon
    /// inverts the state.
    /// </summary>
    private const string IncludedIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<path d=\"M9.70088 14.8973L5.49023 19.9994V14.3653C5.49023 13.8469 5.90456 13.4268 6.41576 13.4268H8.77579C9.287 13.4268 9.70132 13.8469 9.70132 14.3653V14.8973H9.70088Z\" fill=\"#2369F5\"/>\r\n<path d=\"M13.9122 10.3346C13.9122 11.1886 13.2359 11.8811 12.4018 11.8811C11.8841 11.8811 10.8512 11.8756 10.8512 11.8756L10.8496 8.7948C10.8496 8.7948 11.5677 8.78809 12.4018 8.78809C13.2359 8.78809 13.9122 9.48055 13.9122 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M15.0605 10.3346C15.0605 9.48055 15.8214 8.78809 16.7597 8.78809C17.3421 8.78809 18.5041 8.79354 18.5041 8.79354L18.506 11.8744C18.506 11.8744 17.6981 11.8811 16.7597 11.8811C15.8214 11.8811 15.0605 11.1886 15.0605 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M8.09785 8.78809H7.4765C6.59094 8.78809 5.87305 9.48048 5.87305 10.3346C5.87305 11.1887 6.59094 11.8811 7.4765 11.8811H8.09785C8.98342 11.8811 9.70131 11.1887 9.70131 10.3346C9.70131 9.48048 8.98342 8.78809 8.09785 8.78809Z\" fill=\"#2369F5\"/>\r\n<path d=\"M16.8293 3H7.17021C3.21003 3 0 6.24235 0 10.2414C0 13.669 2.35781 16.5399 5.52472 17.2909V14.6888C3.74152 14.0139 2.46912 12.2747 2.46912 10.241C2.46912 7.62291 4.57834 5.49275 7.17065 5.49275H16.8298C19.4221 5.49275 21.5313 7.62291 21.5313 10.241C21.5313 12.859 19.4221 14.9892 16.8298 14.9892H16.6859V17.4828H16.8298C20.79 17.4828 24 14.2405 24 10.2414C24 6.24191 20.7895 3 16.8298 3H16.8293Z\" fill=\"#2369F5\"/>\r\n<path d=\"M9.67284 14.9893V14.9924L7.60938 17.4824H16.6847L16.928 14.9893H9.67284Z\" fill=\"url(#paint0_linear_881_82890)\"/>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82890\" x1=\"10.3535\" y1=\"14.3019\" x2=\"15.1406\" y2=\"19.0419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-color=\"#2369F5\" stop-opacity=\"0\"/>\r\n<stop offset=\"0.06\" stop-color=\"#2369F5\" stop-opacity=\"0.16\"/>\r\n<stop offset=\"0.17\" stop-color=\"#2369F5\" stop-opacity=\"0.41\"/>\r\n<stop offset=\"0.28\" stop-color=\"#2369F5\" stop-opacity=\"0.62\"/>\r\n<stop offset=\"0.38\" stop-color=\"#2369F5\" stop-opacity=\"0.79\"/>\r\n<stop offset=\"0.46\" stop-color=\"#2369F5\" stop-opacity=\"0.9\"/>\r\n<stop offset=\"0.54\" stop-color=\"#2369F5\" stop-opacity=\"0.97\"/>\r\n<stop offset=\"0.6\" stop-color=\"#2369F5\"/>\r\n</linearGradient>\r\n</defs>\r\n</svg>";

    /// <summary>
    /// SVG markup for every state other than Included; like IncludedIcon, in the row menu it marks
    /// the exclude action.
    /// </summary>
    private const string ExcludedIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<g clip-path=\"url(#clip0_881_82952)\">\r\n<path d=\"M9.67281 15.493L5.52344 20.5003V14.9709C5.52344 14.4622 5.93173 14.0498 6.4355 14.0498H8.76119C9.26495 14.0498 9.67325 14.4622 9.67325 14.9709V15.493H9.67281Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M13.9964 10.7409C13.9964 11.6451 13.2705 12.3783 12.3752 12.3783C11.8195 12.3783 10.7107 12.3725 10.7107 12.3725L10.709 9.11063C10.709 9.11063 11.4798 9.10352 12.3752 9.10352C13.2705 9.10352 13.9964 9.83668 13.9964 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M15.041 10.7409C15.041 9.83668 15.767 9.10352 16.6623 9.10352C17.218 9.10352 18.3267 9.10929 18.3267 9.10929L18.3285 12.3712C18.3285 12.3712 17.5577 12.3783 16.6623 12.3783C15.767 12.3783 15.041 11.6451 15.041 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M7.95342 9.11328H7.32822C6.43718 9.11328 5.71484 9.84279 5.71484 10.7427C5.71484 11.6426 6.43718 12.3721 7.32822 12.3721H7.95342C8.84446 12.3721 9.5668 11.6426 9.5668 10.7427C9.5668 9.84279 8.84446 9.11328 7.95342 9.11328Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M16.8293 3.5H7.17021C3.21003 3.5 0 6.74235 0 10.7414C0 14.1691 2.35781 17.0399 5.52472 17.7909V15.1888C3.74152 14.5139 2.46912 12.7747 2.46912 10.741C2.46912 8.12292 4.57834 5.99275 7.17065 5.99275H16.8298C19.4221 5.99275 21.5313 8.12292 21.5313 10.741C21.5313 13.359 19.4221 15.4892 16.8298 15.4892H16.6859V17.9828H16.8298C20.79 17.9828 24 14.7405 24 10.7414C24 6.74191 20.7895 3.5 16.8298 3.5H16.8293Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M9.67284 15.4893V15.4924L7.60938 17.9825H16.6847V15.4893H9.67284Z\" fill=\"url(#paint0_linear_881_82952)\"/>\r\n</g>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82952\" x1=\"10.3535\" y1=\"14.8019\" x2=\"15.1406\" y2=\"19.5419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-opacity=\"0\"/>\r\n<stop offset=\"0.1\" stop-opacity=\"0.25\"/>\r\n<stop offset=\"0.25\" stop-opacity=\"0.58\"/>\r\n<stop offset=\"0.39\" stop-opacity=\"0.6\"/>\r\n</linearGradient>\r\n<clipPath id=\"clip0_881_82952\">\r\n<rect width=\"24\" height=\"24\" fill=\"white\"/>\r\n</clipPath>\r\n</defs>\r\n</svg>";

    /// <summary>
    /// Used only by OnDocumentViewClick to open the content dialog for documents that have a Type.
    /// </summary>
    [Inject]
    private IDialogService _dialog { get; set; }

    /// <summary>
    /// Used only by OnDocumentViewClick to launch the URL of documents whose Type is null.
    /// </summary>
    [Inject]
    private IChatLink _chatLink { get; set; }

    /// <summary>
    /// Holds all page state; render methods read from it and event callbacks write user input back
    /// to it.
    /// </summary>
    [Inject]
    private IIdaContentCuratorViewModel _viewModel { get; set; }

    /// <summary>
    /// A non-null placeholder until the reference capture in BuildDocumentGrid replaces it with the
    /// rendered grid, which OnDocumentsChangedAsync reloads.
    /// </summary>
    private MudDataGrid<IdaFeedbackSearchResultDM> _documentDataGrid = new MudDataGrid<IdaFeedbackSearchResultDM>();

    /// <summary>
    /// Replaced by the reference capture in BuildSearchBar with the rendered search field.
    /// </summary>
    private MudTextField<string> _searchTextField = new MudTextField<string>();

    /// <summary>
    /// Computed on every read, so the state column header follows layout changes: empty on mobile,
    /// the localized toggle title otherwise.
    /// </summary>
    private string _toggleIdaStatusTitle => LayoutViewModel.IsMobile ? string.Empty : Strings.ToggleIdaStatus;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Root container; its child content builds the search bar, chips and grid in that order.
        // The helpers use separate ranges of constant sequence numbers, which Blazor's diffing
        // relies on.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Square", true);
        builder.AddComponentParameter(2, "Elevation", 0);
        builder.AddComponentParameter(3, "Class", "pa-2");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
        {
            BuildSearchBar(paper);
            BuildDocumentTypeChips(paper);
            BuildDocumentGrid(paper);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one row holding the search field, the source select and, when available, a link to
    /// the source.
    /// </summary>
    private void BuildSearchBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(5);
        builder.AddComponentParameter(6, "Row", true);
        builder.AddComponentParameter(7, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(8, "StretchItems", (StretchItems?)StretchItems.Start);
        builder.AddComponentParameter(9, "Class", "mb-4");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudTextField<string>>(11);
            // With Immediate set, the value is pushed to the view model 500 ms after typing stops
            // rather than on blur.
            stack.AddComponentParameter(12, "DebounceInterval", 500d);
            stack.AddComponentParameter(13, "Clearable", true);
            stack.AddComponentParameter(14, "Immediate", true);
            stack.AddComponentParameter(15, "InputType", InputType.Text);
            stack.AddComponentParameter(16, "AdornmentIcon", Icons.Material.Filled.Search);
            stack.AddComponentParameter(17, "Variant", Variant.Outlined);
            stack.AddComponentParameter(18, "Placeholder", Strings.SearchIdaContent);
            stack.AddComponentParameter(19, "Label", Strings.Search);
            stack.AddComponentParameter(20, "Value", _viewModel.Search);
            // Assigns Search directly; the Value parameter above reads it back on the next render.
            stack.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _viewModel.Search = value));
            // Keeps _searchTextField pointing at the rendered field instance.
            stack.AddComponentReferenceCapture(22, component => _searchTextField = (MudTextField<string>)component);
            stack.CloseComponent();

            stack.OpenElement(24, "div");
            stack.AddAttribute(25, "style", "max-width:300px");
            stack.OpenComponent<MudSelect<string>>(26);
            stack.AddComponentParameter(27, "Label", Strings.Sources);
            // Disabled while IndexId is empty, which is the case on the first render, before
            // OnAfterRender picks the first index.
            stack.AddComponentParameter(28, "Disabled", string.IsNullOrEmpty(_viewModel.IndexId));
            stack.AddComponentParameter(29, "Variant", Variant.Outlined);
            stack.AddComponentParameter(30, "Value", _viewModel.IndexId);
            stack.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _viewModel.IndexId = value));
            stack.AddAttribute(32, "ChildContent", (RenderFragment)(select =>
            {
                // Each entry of Indices becomes one option, with Key as the bound value and Value
                // as the visible text.
                foreach (var index in _viewModel.Indices)
                {
                    select.OpenComponent<MudSelectItem<string>>(33);
                    select.AddComponentParameter(34, "Value", index.Key);
                    select.AddAttribute(35, "ChildContent", (RenderFragment)(item => item.AddContent(36, index.Value)));
                    select.CloseComponent();
                }
            }));
            stack.CloseComponent();
            stack.CloseElement();

            // The open-in-new button appears only when the view model has a non-empty
            // DocumentSourceUrl; Target _blank opens it in a new browser tab.
            if (!string.IsNullOrEmpty(_viewModel.DocumentSourceUrl))
            {
                stack.OpenComponent<MudIconButton>(37);
                stack.AddComponentParameter(38, "Icon", Icons.Material.Filled.OpenInNew);
                stack.AddComponentParameter(39, "Href", _viewModel.DocumentSourceUrl);
                stack.AddComponentParameter(40, "Target", "_blank");
                stack.AddComponentParameter(41, "Size", Size.Large);
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildDocumentTypeChips(RenderTreeBuilder builder)
    {
        // Selected chips represent the excluded document types; each selection change replaces
        // ExcludedDocumentTypes with the collection the chip set reports.
        builder.OpenComponent<MudChipSet<DocumentTypeDM>>(43);
        // When the index is not a document index, the chip set is still rendered but given the
        // invisible class instead of being left out of the tree.
        builder.AddComponentParameter(44, "Class", "mb-2 " + (_viewModel.IsDocumentIndex ? "" : "invisible"));
        builder.AddComponentParameter(45, "SelectionMode", SelectionMode.ToggleSelection);
        builder.AddComponentParameter(46, "SelectedValues", _viewModel.ExcludedDocumentTypes);
        builder.AddComponentParameter(47, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<DocumentTypeDM>>(this, values => _viewModel.ExcludedDocumentTypes = values));
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(chips =>
        {
            // One chip per DocumentTypes entry: Key is the chip value matched against the
            // selection, Value its label.
            for (var i = 0; i < _viewModel.DocumentTypes.Count; i++)
            {
                chips.OpenComponent<MudChip<DocumentTypeDM>>(49);
                chips.AddComponentParameter(50, "Value", _viewModel.DocumentTypes[i].Key);
                chips.AddComponentParameter(51, "Text", _viewModel.DocumentTypes[i].Value);
                chips.AddComponentParameter(52, "SelectedColor", (Color?)Color.Primary);
                chips.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildDocumentGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDataGrid<IdaFeedbackSearchResultDM>>(54);
        // The grid calls ReloadDataAsync for paging and sorting and whenever ReloadServerData is
        // called on it.
        builder.AddComponentParameter(55, "ServerData", new Func<GridState<IdaFeedbackSearchResultDM>, Task<GridData<IdaFeedbackSearchResultDM>>>(ReloadDataAsync));
        builder.AddComponentParameter(56, "Elevation", 0);
        builder.AddComponentParameter(57, "Breakpoint", Breakpoint.None);
        builder.AddAttribute(58, "Columns", (RenderFragment)BuildColumns);
        builder.AddAttribute(179, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudDataGridPager<IdaFeedbackSearchResultDM>>(180);
            // The page size selector is hidden on mobile; the pager itself is always shown.
            pager.AddComponentParameter(181, "PageSizeSelector", !LayoutViewModel.IsMobile);
            pager.AddComponentParameter(182, "RowsPerPageString", Strings.RowsPerPage);
            pager.CloseComponent();
        }));
        // Keeps _documentDataGrid on the live grid so OnDocumentsChangedAsync can reload it.
        builder.AddComponentReferenceCapture(183, component => _documentDataGrid = (MudDataGrid<IdaFeedbackSearchResultDM>)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Defines five columns: title, last feedback date, state toggle, analytics and the row menu.
    /// The date and analytics columns are hidden on mobile.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<PropertyColumn<IdaFeedbackSearchResultDM, string>>(59);
        // Bound to Title, so sorting this column yields the Title sort name handled in
        // ReloadDataAsync.
        columns.AddComponentParameter(60, "Property", (Expression<Func<IdaFeedbackSearchResultDM, string>>)(x => x.Title));
        columns.AddComponentParameter(61, "Title", Strings.Name);
        columns.AddComponentParameter(62, "CellClass", "px-1");
        // The subtitle is the item's Type as text, or the localized Document label when Type is
        // null.
        columns.AddComponentParameter(63, "CellTemplate", (RenderFragment<CellContext<IdaFeedbackSearchResultDM>>)(context => cell =>
            BuildTitleBlock(cell, context.Item, context.Item.Type?.ToString() ?? Strings.Document)));
        columns.CloseComponent();

        columns.OpenComponent<PropertyColumn<IdaFeedbackSearchResultDM, DateTimeOffset>>(86);
        // A nested property; a dotted sort name such as Voting.VoteModifiedDate becomes
        // Voting/VoteModifiedDate in ReloadDataAsync.
        columns.AddComponentParameter(87, "Property", (Expression<Func<IdaFeedbackSearchResultDM, DateTimeOffset>>)(x => x.Voting.VoteModifiedDate));
        columns.AddComponentParameter(88, "Title", Strings.LastFeedbackDate);
        columns.AddComponentParameter(89, "Hidden", LayoutViewModel.IsMobile);
        columns.AddComponentParameter(90, "CellClass", "px-1");
        columns.AddComponentParameter(91, "CellTemplate", (RenderFragment<CellContext<IdaFeedbackSearchResultDM>>)(context => cell =>
            cell.AddContent(92, GetDateString(context.Item.Voting.VoteModifiedDate))));
        columns.CloseComponent();

        columns.OpenComponent<TemplateColumn<IdaFeedbackSearchResultDM>>(94);
        columns.AddComponentParameter(95, "Title", _toggleIdaStatusTitle);
        columns.AddComponentParameter(96, "CellClass", "px-1");
        columns.AddComponentParameter(97, "CellTemplate", (RenderFragment<CellContext<IdaFeedbackSearchResultDM>>)(context => cell =>
            BuildStateCell(cell, context.Item)));
        columns.CloseComponent();

        columns.OpenComponent<TemplateColumn<IdaFeedbackSearchResultDM>>(122);
        columns.AddComponentParameter(123, "Title", Strings.Analytics);
        // A template column has no bound property, so sorting relies on the SortBy function below.
        columns.AddComponentParameter(124, "Sortable", (bool?)true);
        // The function ignores its argument and always returns "Voting", so ReloadDataAsync can
        // evaluate it on a blank item to recover this key.
        columns.AddComponentParameter(125, "SortBy", new Func<IdaFeedbackSearchResultDM, object>(_ => "Voting"));
        columns.AddComponentParameter(126, "Hidden", LayoutViewModel.IsMobile);
        columns.AddComponentParameter(127, "CellClass", "px-1");
        columns.AddComponentParameter(128, "CellTemplate", (RenderFragment<CellContext<IdaFeedbackSearchResultDM>>)(context => cell =>
        {
            cell.OpenComponent<IdaVotes>(129);
            cell.AddComponentParameter(130, "Voting", context.Item.Voting);
            cell.CloseComponent();
        }));
        columns.CloseComponent();

        columns.OpenComponent<TemplateColumn<IdaFeedbackSearchResultDM>>(132);
        columns.AddComponentParameter(133, "CellClass", "px-1");
        columns.AddComponentParameter(134, "CellTemplate", (RenderFragment<CellContext<IdaFeedbackSearchResultDM>>)(context => cell =>
            BuildMenuCell(cell, context.Item)));
        columns.CloseComponent();
    }

    /// <summary>
    /// Shared by the title column (subtitle is the type) and the row menu (subtitle is the feedback
    /// date). It renders the item's icon beside its title and a greyed caption.
    /// </summary>
    private void BuildTitleBlock(RenderTreeBuilder builder, IdaFeedbackSearchResultDM item, string subtitle)
    {
        builder.OpenComponent<MudStack>(64);
        builder.AddComponentParameter(65, "Row", true);
        builder.AddComponentParameter(66, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudIcon>(68);
            row.AddComponentParameter(69, "Icon", item.GetIcon());
            row.AddComponentParameter(70, "Size", Size.Large);
            row.CloseComponent();

            row.OpenComponent<MudStack>(72);
            row.AddComponentParameter(73, "Spacing", 0);
            row.AddAttribute(74, "ChildContent", (RenderFragment)(texts =>
            {
                texts.OpenComponent<MudText>(75);
                texts.AddComponentParameter(76, "Typo", Typo.body2);
                texts.AddAttribute(77, "ChildContent", (RenderFragment)(text => text.AddContent(78, item.Title)));
                texts.CloseComponent();

                texts.OpenComponent<MudText>(80);
                texts.AddComponentParameter(81, "Style", "font-weight: 400; color: var(--mud-palette-text-disabled)");
                texts.AddComponentParameter(82, "Typo", Typo.caption);
                texts.AddAttribute(83, "ChildContent", (RenderFragment)(text => text.AddContent(84, subtitle)));
                texts.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildStateCell(RenderTreeBuilder builder, IdaFeedbackSearchResultDM item)
    {
        // Only Included counts as included; any other state is rendered with the excluded icon and
        // label.
        var isIncluded = item.State == DocumentStateDM.Included;
        // The same click handler serves both layouts and flips the item's state.
        var onClick = EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDocumentStateClickAsync(item));

        // Mobile gets a small icon-only button; the desktop branch below renders an outlined text
        // button, and the early return keeps the two from both being built.
        if (LayoutViewModel.IsMobile)
        {
            builder.OpenComponent<MudIconButton>(98);
            builder.AddComponentParameter(99, "Icon", isIncluded ? IncludedIcon : ExcludedIcon);
            builder.AddComponentParameter(100, "Size", Size.Small);
            builder.AddComponentParameter(101, "OnClick", onClick);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudButton>(106);
        builder.AddComponentParameter(107, "Variant", Variant.Outlined);
        if (isIncluded)
        {
            // Only the included state sets a color; excluded buttons keep the default color.
            builder.AddComponentParameter(108, "Color", Color.Primary);
        }
        builder.AddComponentParameter(109, "StartIcon", isIncluded ? IncludedIcon : ExcludedIcon);
        builder.AddComponentParameter(110, "Size", Size.Small);
        builder.AddComponentParameter(111, "OnClick", onClick);
        builder.AddAttribute(112, "ChildContent", (RenderFragment)(text =>
            text.AddContent(113, isIncluded ? Strings.Included : Strings.Excluded)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a row menu with a preview (title, feedback date, votes), an optional View item and an
    /// item that toggles the state.
    /// </summary>
    private void BuildMenuCell(RenderTreeBuilder builder, IdaFeedbackSearchResultDM item)
    {
        builder.OpenComponent<MudMenu>(135);
        builder.AddComponentParameter(136, "Icon", Icons.Material.Filled.MoreHoriz);
        builder.AddComponentParameter(137, "AnchorOrigin", Origin.TopRight);
        builder.AddComponentParameter(138, "TransformOrigin", Origin.BottomRight);
        builder.AddAttribute(139, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<MudPaper>(140);
            menu.AddComponentParameter(141, "Elevation", 0);
            menu.AddComponentParameter(142, "Class", "ma-2");
            menu.AddComponentParameter(143, "MaxWidth", "350px");
            menu.AddAttribute(144, "ChildContent", (RenderFragment)(paper =>
            {
                BuildTitleBlock(paper, item, GetDateString(item.Voting.VoteModifiedDate));

                paper.OpenComponent<IdaVotes>(167);
                paper.AddComponentParameter(168, "Voting", item.Voting);
                paper.CloseComponent();
            }));
            menu.CloseComponent();

            // The View item appears only for items with a non-empty Url.
            if (!string.IsNullOrEmpty(item.Url))
            {
                menu.OpenComponent<MudMenuItem>(169);
                menu.AddComponentParameter(170, "Icon", Icons.Material.Filled.OpenInNew);
                menu.AddComponentParameter(171, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDocumentViewClick(item)));
                menu.AddAttribute(172, "ChildContent", (RenderFragment)(text => text.AddContent(173, Strings.View)));
                menu.CloseComponent();
            }

            menu.OpenComponent<MudMenuItem>(174);
            // Icon and label describe the action, which is the opposite of the current state: an
            // included item shows the exclude icon and text.
            menu.AddComponentParameter(175, "Icon", GetMenuStateIcon(item.State));
            menu.AddComponentParameter(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDocumentStateClickAsync(item)));
            menu.AddAttribute(177, "ChildContent", (RenderFragment)(text => text.AddContent(178, GetMenuStateString(item.State))));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Registers the area and page names used for tracking.
        InitializeTracking("ida", "contentCuration");

        SetBindingContext(_viewModel);

        StartProcessingBreakpointChanges();

        // Any change to the view model's Documents triggers a grid reload; Dispose removes this
        // same callback.
        INotifyPropertyChangedEx.RegisterPropertyChangedCallback(_viewModel, nameof(_viewModel.Documents), OnDocumentsChangedAsync);
    }

    /// <inheritdoc />
    protected override void OnAfterRender(bool firstRender)
    {
        // Runs once after the first render; assigning IndexId here is what gives the source select
        // a value and enables it.
        if (firstRender)
        {
            // Select the first key in the IndexId
            _viewModel.IndexId = _viewModel.Indices.FirstOrDefault().Key;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Unregisters with the same view model, property name and handler used in OnInitialized so
        // the view model no longer calls into a disposed component.
        INotifyPropertyChangedEx.RemovePropertyChangedCallback(_viewModel, nameof(_viewModel.Documents), OnDocumentsChangedAsync);

        // Also runs the base component's disposal.
        base.Dispose();
    }

    private string GetDateString(DateTimeOffset date)
    {
        // DateTimeOffset.MinValue means no feedback date and gives an empty string; other dates
        // are converted to local time and shown with the culture's long date pattern.
        return date != DateTimeOffset.MinValue ? date.ToLocalTime().ToString("D") : string.Empty;
    }

    private string GetMenuStateIcon(DocumentStateDM state)
    {
        // Returns the icon of the target state, not the current one: Included gives ExcludedIcon
        // and every other state gives IncludedIcon.
        return state == DocumentStateDM.Included
            ? ExcludedIcon
            : IncludedIcon;
    }

    private string GetMenuStateString(DocumentStateDM state)
    {
        // Like GetMenuStateIcon, returns the label of the action: Included gives the exclude text,
        // any other state the include text.
        return state == DocumentStateDM.Included
            ? Strings.ExcludeFromIda
            : Strings.IncludeInIda;
    }

    /// <summary>
    /// A null Type marks a website, opened via the chat link; any typed document is shown in the
    /// content dialog instead.
    /// </summary>
    private async void OnDocumentViewClick(IdaFeedbackSearchResultDM document)
    {
        if (document.Type == null)
        {
            // View website.
            await _chatLink.LaunchUrlAsync(document.Url, true);
        }
        else
        {
            IdaFeedbackContentDialog.Show(_dialog, document);
        }
    }

    /// <summary>
    /// Turns the grid's sort definitions into "field direction" strings, stores them with the page
    /// and page size on the view model, and returns the view model's current Documents and
    /// TotalCount.
    /// </summary>
    private async Task<GridData<IdaFeedbackSearchResultDM>> ReloadDataAsync(GridState<IdaFeedbackSearchResultDM> state)
    {
        var orderBy = new List<string>();
        // A null state or an empty sort list leaves orderBy empty, so the Title default below
        // applies.
        foreach (var sort in state?.SortDefinitions ?? new List<SortDefinition<IdaFeedbackSearchResultDM>>())
        {
            // A SortBy that parses as a GUID is not a property name, so the key is taken from
            // SortFunc on a blank item; for the analytics column this yields "Voting".
            var sortBy = Guid.TryParse(sort.SortBy, out _) ? sort.SortFunc(new IdaFeedbackSearchResultDM()).ToString() : sort.SortBy;
            // Converts a nested path to slash form, e.g. Voting.VoteModifiedDate becomes
            // Voting/VoteModifiedDate.
            sortBy = sortBy?.Replace(".", "/");

            // For example, an ascending sort on Title gives "Title asc".
            var sorting = sort.Descending ? "desc" : "asc";

            if (!string.IsNullOrEmpty(sortBy))
            {
                // Voting is mapped to a vote count and always sorted descending: ascending gives
                // "Voting/UpVotes desc", descending gives "Voting/DownVotes desc".
                if (sortBy == "Voting")
                {
                    var orderByKey = sort.Descending ? "DownVotes" : "UpVotes";
                    sortBy = $"{sortBy}/{orderByKey}";
                    sorting = "desc";
                }

                orderBy.Add($"{sortBy} {sorting}");
            }
        }

        // With no usable sort, the order falls back to "Title asc".
        orderBy = !orderBy.Any() ? new List<string> { $"{nameof(IdaFeedbackSearchResultDM.Title)} asc" } : orderBy;

        // Compares the joined strings, e.g. "Title asc" against "Title asc", and assigns a new
        // collection only when the text differs, so an unchanged sort leaves OrderBy untouched.
        if (string.Join(",", orderBy) != string.Join(",", _viewModel.OrderBy))
        {
            _viewModel.OrderBy = new ObservableCollection<string>(orderBy);
        }

        // Without a grid state, page 0 and page size 10 are used.
        _viewModel.Page = state?.Page ?? 0;
        _viewModel.PageSize = state?.PageSize ?? 10;

        // Wraps the view model's current Documents and TotalCount in an already completed task; no
        // loading is awaited here.
        return await Task.FromResult(new GridData<IdaFeedbackSearchResultDM>()
        {
            TotalItems = _viewModel.TotalCount,
            Items = _viewModel.Documents
        });
    }

    /// <summary>
    /// Flips the state on the item itself before running the command: Included becomes Excluded and
    /// any other state becomes Included. The command then receives the already updated item.
    /// </summary>
    private async void OnDocumentStateClickAsync(IdaFeedbackSearchResultDM document)
    {
        document.State = document.State == DocumentStateDM.Included ? DocumentStateDM.Excluded : DocumentStateDM.Included;
        await _viewModel.DocumentStateCommand.ExecuteAsync(document);
    }

    /// <summary>
    /// Reloading makes the grid call ReloadDataAsync again, which returns the new Documents.
    /// </summary>
    private async void OnDocumentsChangedAsync() => await _documentDataGrid.ReloadServerData();
}
