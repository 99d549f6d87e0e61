/*
 * Renders, in code rather than markup, a panel listing IDA document sources, and renders nothing
 * unless IdaUseDocumentEnabled is set. The content appears only when the user passes the "Ida"
 * policy. BuildRenderTree wraps it in a paper and an authorization view, and
 * BuildAuthorizedContent then adds a header row (BuildHeader) and a read-only tree
 * (BuildSourceList). The tree's items come from the injected view model's Sources, and
 * BuildSourceItem gives each one its own IdaDocumentSettings editor. The add buttons run the view
 * model's commands and are hidden in group settings or while ShowNewSource is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Ida;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Secondary;

/// <summary>
/// Displays and manages UI elements for configuring IDA document sources within organization or group settings.
/// </summary>
/// <remarks>Use this component to allow users to view, add, or edit IDA document sources as part of administrative
/// workflows. The component adapts its UI based on whether it is used for group settings or general organization
/// settings, and restricts certain features such as adding new sources in group context. UI elements are rendered only
/// if document sources are enabled, and content is wrapped in a Blazor authorization view to control access.</remarks>
public class SecondaryIdaSettings : NowComponent, IDisposable
{
    /// <summary>
    /// Shared by both add buttons: a transparent background with the border and text in the
    /// palette's darkened info colour.
    /// </summary>
    private const string OutlinedInfoButtonStyle =
        "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);";

    /// <summary>
    /// Gets or sets a value indicating whether document sources are enabled in the Ida component.
    /// </summary>
    [Parameter, EditorRequired]
    public bool IdaUseDocumentEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the settings are applied to a group rather than the organization.
    /// </summary>
    [Parameter]
    public bool ForGroupSettings { get; set; }

    /// <summary>
    /// Supplies Sources, ShowNewSource and the two add commands, and is set as the binding context
    /// in OnInitialized.
    /// </summary>
    [Inject]
    IIdaDocumentSourceListViewModel viewModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any component is opened yields empty output, so not even the
        // authorization view is created.
        if (!IdaUseDocumentEnabled)
        {
            return;
        }

        // Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        // keep them constant when editing, and never compute them at runtime.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenComponent<AuthorizeView>(3);
            paperBuilder.AddComponentParameter(4, "Policy", "Ida");
            // The authentication state is ignored, and the method group BuildAuthorizedContent
            // serves as the fragment shown only when the "Ida" policy succeeds.
            paperBuilder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(_ => BuildAuthorizedContent));
            paperBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(6);
        builder.AddComponentParameter(7, "Row", true);
        // Lets the first child, the title, take the spare width so the buttons sit after it in the
        // row.
        builder.AddComponentParameter(8, "StretchItems", (StretchItems?)StretchItems.Start);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildHeader);
        builder.CloseComponent();

        builder.OpenComponent<MudTreeView<string>>(36);
        // The tree only lists and expands sources; editing happens in the nested
        // IdaDocumentSettings.
        builder.AddComponentParameter(37, "ReadOnly", true);
        builder.AddAttribute(38, "ChildContent", (RenderFragment)BuildSourceList);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(10);
        builder.AddComponentParameter(11, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(12, "Style", "font-weight:bold;");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(14, Strings.AllIdaDocumentSources)));
        builder.CloseComponent();

        // While a new source is shown or in group context, only the title renders and both add
        // buttons are left out.
        if (viewModel.ShowNewSource || ForGroupSettings)
        {
            return;
        }

        // The SharePoint button needs the extra "IdaSharePointSource" policy, while the blob
        // button below relies only on the outer "Ida" check.
        builder.OpenComponent<AuthorizeView>(15);
        builder.AddComponentParameter(16, "Policy", "IdaSharePointSource");
        builder.AddAttribute(17, "Authorized", (RenderFragment<AuthenticationState>)(_ => sharePointBuilder =>
        {
            sharePointBuilder.OpenComponent<MudButton>(18);
            sharePointBuilder.AddComponentParameter(19, "id", BuildId("addSharePointSource"));
            sharePointBuilder.AddComponentParameter(20, "Style", OutlinedInfoButtonStyle);
            sharePointBuilder.AddComponentParameter(21, "Color", Color.Info);
            // The callback is created with this component as receiver, so the click is dispatched
            // through this component.
            sharePointBuilder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSharePointSource));
            sharePointBuilder.AddComponentParameter(23, "Variant", Variant.Outlined);
            sharePointBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(25, Strings.AddSharePointSource)));
            sharePointBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(27);
        builder.AddComponentParameter(28, "id", BuildId("addBlobSource"));
        builder.AddComponentParameter(29, "Style", OutlinedInfoButtonStyle);
        builder.AddComponentParameter(30, "Color", Color.Info);
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBlobSource));
        builder.AddComponentParameter(32, "Variant", Variant.Outlined);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(34, Strings.AddBlobSource)));
        builder.CloseComponent();
    }

    private void BuildSourceList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Collection<IBaseIdaDocumentSourceDM>>(39);
        // The cast passes Sources to the generic Collection as exactly the item type it is
        // declared with.
        builder.AddComponentParameter(40, "Items", (IEnumerable<IBaseIdaDocumentSourceDM>)viewModel.Sources);
        builder.AddComponentParameter(41, "Spacing", 1);
        // Each item is captured in the closure and handed to BuildSourceItem together with the
        // builder of its own fragment.
        builder.AddAttribute(42, "ItemTemplate", (RenderFragment<IBaseIdaDocumentSourceDM>)(item => itemBuilder => BuildSourceItem(itemBuilder, item)));
        // The fragment given as EmptyResults is a centred heading with the no-sources text.
        builder.AddAttribute(59, "EmptyResults", (RenderFragment)(emptyBuilder =>
        {
            emptyBuilder.OpenComponent<MudText>(60);
            emptyBuilder.AddComponentParameter(61, "Class", "mt-10");
            emptyBuilder.AddComponentParameter(62, "Align", Align.Center);
            emptyBuilder.AddComponentParameter(63, "Typo", Typo.h5);
            emptyBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(65, Strings.NoIdaDocumentSourcesFound)));
            emptyBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSourceItem(RenderTreeBuilder builder, IBaseIdaDocumentSourceDM item)
    {
        builder.OpenComponent<MudTreeViewItem<string>>(43);
        // The source's Id is the tree value of the node.
        builder.AddComponentParameter(44, "Value", item.Id);
        builder.AddComponentParameter(45, "Expanded", item.IsExpanded);
        // Expanded and ExpandedChanged together bind expansion two-way, storing the state on the
        // item itself so it is restored on the next render.
        builder.AddComponentParameter(46, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool expanded) => { item.IsExpanded = expanded; }));
        builder.AddAttribute(47, "BodyContent", (RenderFragment<MudTreeViewItem<string>>)(_ => bodyBuilder =>
        {
            bodyBuilder.OpenComponent<MudText>(48);
            bodyBuilder.AddComponentParameter(49, "Typo", Typo.body1);
            bodyBuilder.AddComponentParameter(50, "Style", "font-weight:bold;");
            bodyBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(52, item.Name)));
            bodyBuilder.CloseComponent();
        }));
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenElement(54, "div");
            childBuilder.AddAttribute(55, "class", "ml-8");
            // Each source gets its own settings editor, indented by ml-8, and ForGroupSettings is
            // passed down so the editor can adapt to group context.
            childBuilder.OpenComponent<IdaDocumentSettings>(56);
            childBuilder.AddComponentParameter(57, "IdaDocumentSource", item);
            childBuilder.AddComponentParameter(58, "ForGroupSettings", ForGroupSettings);
            childBuilder.CloseComponent();
            childBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void AddSharePointSource()
    {
        // Both add commands are run with a null parameter.
        viewModel.AddSharePointSourceCommand.Execute(null);
    }

    private void AddBlobSource()
    {
        viewModel.AddBlobSourceCommand.Execute(null);
    }

    protected override void OnInitialized()
    {
        // Tracking is set up before the view model becomes the binding context.
        InitializeTracking("forms", "moreIdaSettings");
        SetBindingContext(viewModel);
    }

    public void Dispose()
    {
        // Forwards disposal to the base component so its own cleanup runs.
        base.Dispose();
    }
}
