/*
 * Renders a call media side panel for a knowledge collection: a header with a close button, media
 * filter chips, and two thumbnail grids. On initialization it sets up tracking, sets the injected
 * view model as the binding context, starts breakpoint processing and runs the view model's
 * active-call command. Chip selections are combined into one filter value and passed to the view
 * model's filter command. The call-filtered and collection-filtered lists the view model exposes
 * are read on each render. The close button chooses which drawer to close based on whether the
 * layout is mobile.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;

public class KnowledgeCollectionCallMedia : NowComponent, IDisposable
{
    [Inject]
    private IDrawerManager drawerManager { get; set; } = null!;


    [Inject]
    private IKnowledgeCollectionCallDetailsViewModel viewModel { get; set; } = null!;
    #region Lifetime

    /// <summary>
    /// Tracking, binding and breakpoint processing are all set up first, so the active-call command
    /// runs last.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("knowledgeCollection", "callMedia");
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
        viewModel.SetForActiveCallCommand.Execute(null);
    }

    /// <summary>
    /// Cleanup is left entirely to the base component. Declaring IDisposable here means Blazor
    /// calls this method when the component is removed.
    /// </summary>
    public void Dispose()
    {
        base.Dispose();
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Each RenderFragment callback gets its own builder, so sequence numbers start again at 0 in
    /// every Build method. The outer stack fills the full height, and everything else is drawn by
    /// BuildPanel.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Style", "height:100%;");
        builder.AddComponentParameter(2, "Spacing", 1);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildPanel);
        builder.CloseComponent();
    }

    private void BuildPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddComponentParameter(4, "Class", "my-2 mr-2");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildHeader);
        builder.CloseComponent();

        // While the view model is busy, only the header and a loader are drawn. The early return
        // skips the chips and the media, so filters cannot be changed during loading.
        if (viewModel.IsBusy)
        {
            builder.OpenComponent<IndeterminateLoader>(6);
            builder.CloseComponent();
            return;
        }

        // Multi-selection means that each change hands HandleCallMediaChanged the whole current
        // set of selected values, not just the chip that changed.
        builder.OpenComponent<MudChipSet<KnowledgeCollectionCallMediaFilters>>(7);
        builder.AddComponentParameter(8, "SelectionMode", SelectionMode.MultiSelection);
        builder.AddComponentParameter(9, "SelectedValuesChanged",
            EventCallback.Factory.Create<IReadOnlyCollection<KnowledgeCollectionCallMediaFilters>>(this, HandleCallMediaChanged));
        builder.AddComponentParameter(10, "Class", "mx-4");
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)BuildFilterChips);
        builder.CloseComponent();

        builder.OpenComponent<MudContainer>(12);
        builder.AddComponentParameter(13, "Class", "px-4 overflow-auto");
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)BuildMedia);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", Icons.Material.Filled.Close);
        builder.AddComponentParameter(2, "Class", "ml-1");
        builder.AddComponentParameter(3, "Color", Color.Dark);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseButtonClicked));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.h6);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, Strings.Media)));
        builder.CloseComponent();
    }

    private void BuildFilterChips(RenderTreeBuilder builder)
    {
        BuildFilterChip(builder, "ml-0", "imagesChip", KnowledgeCollectionCallMediaFilters.Images, Strings.Images);

        // The videos chip is only rendered for users who satisfy the "UploadFilesVideoRecording"
        // policy. Other users see only the images chip. Sequence numbers 10 to 12 sit above the 0
        // to 7 that BuildFilterChip writes into this same builder.
        builder.OpenComponent<AuthorizeView>(10);
        builder.AddComponentParameter(11, "Policy", "UploadFilesVideoRecording");
        builder.AddComponentParameter(12, "Authorized", (RenderFragment<AuthenticationState>)(context => chip =>
            BuildFilterChip(chip, null, "videosChip", KnowledgeCollectionCallMediaFilters.Videos, Strings.Videos)));
        builder.CloseComponent();
    }

    private void BuildFilterChip(RenderTreeBuilder builder, string? cssClass, string idName, KnowledgeCollectionCallMediaFilters filter, string text)
    {
        builder.OpenComponent<MudChip<KnowledgeCollectionCallMediaFilters>>(0);
        // Class is only passed when a value is given, so the videos chip (null) keeps the chip's
        // default Class.
        if (cssClass != null)
            builder.AddComponentParameter(1, "Class", cssClass);
        // The id is added as a plain HTML attribute rather than a component parameter. Its value
        // comes from BuildId with the given name.
        builder.AddAttribute(2, "id", BuildId(idName));
        builder.AddComponentParameter(3, "Value", filter);
        builder.AddComponentParameter(4, "Variant", (Variant?)Variant.Text);
        builder.AddComponentParameter(5, "Color", (Color?)Color.Default);
        builder.AddComponentParameter(6, "SelectedColor", (Color?)Color.Primary);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    private void BuildMedia(RenderTreeBuilder builder)
    {
        // Media for the current call goes at the top level. Media from the wider collection goes
        // inside a panel that starts expanded.
        BuildThumbnailStack(builder, viewModel.CallFilteredMedia);

        builder.OpenComponent<MudExpansionPanel>(10);
        builder.AddComponentParameter(11, "Class", "ma-0 header-px-0 expand-panel-header");
        builder.AddComponentParameter(12, "Text", Strings.FromThisCollection);
        builder.AddComponentParameter(13, "Gutters", false);
        builder.AddComponentParameter(14, "Expanded", true);
        builder.AddComponentParameter(15, "Dense", true);
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(panel => BuildThumbnailStack(panel, viewModel.CollectionFilteredMedia)));
        builder.CloseComponent();
    }

    private void BuildThumbnailStack(RenderTreeBuilder builder, IEnumerable<KnowledgeItemDM> items)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 1);
        builder.AddComponentParameter(3, "Class", "flex-wrap");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack => BuildThumbnails(stack, items)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every item becomes a 100x100 rounded thumbnail inside its own div, with its label and more
    /// menu shown. Each thumbnail is identified by the current collection id plus the item id. An
    /// empty sequence draws nothing, but the surrounding stack is still rendered.
    /// </summary>
    private void BuildThumbnails(RenderTreeBuilder builder, IEnumerable<KnowledgeItemDM> items)
    {
        foreach (var item in items)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<KnowledgeCollectionThumbnail>(1);
            builder.AddComponentParameter(2, "CollectionId", viewModel.CurrentKnowledgeCollectionId);
            builder.AddComponentParameter(3, "ItemId", item.Id);
            builder.AddComponentParameter(4, "Width", 100);
            builder.AddComponentParameter(5, "Height", 100);
            builder.AddComponentParameter(6, "ShowMoreMenu", true);
            builder.AddComponentParameter(7, "ShowLabel", true);
            builder.AddComponentParameter(8, "Rounded", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    #endregion
    /// <summary>
    /// The selected flags are OR-ed together. For example, selecting Images and Videos sends Images
    /// | Videos, while an empty or null selection sends None. The command is always executed, so
    /// clearing every chip is also reported to the view model.
    /// </summary>
    private void HandleCallMediaChanged(IReadOnlyCollection<KnowledgeCollectionCallMediaFilters> values)
    {
        var mediaFilters = KnowledgeCollectionCallMediaFilters.None;
        if (values != null)
        {
            foreach (var filter in values)
            {
                mediaFilters |= filter;
            }

        }
        viewModel.SetCallMediaFilterCommand.Execute(mediaFilters);
    }

    /// <summary>
    /// Handle the call close button click.  
    /// </summary>
    private void OnCloseButtonClicked()
    {
        // On non-mobile layouts the persistent drawer is closed. On mobile, the call media drawer
        // is closed instead.
        if (!LayoutViewModel.IsMobile)
            drawerManager.ClosePersistentDrawer();
        else
            drawerManager.CloseCallMediaDrawer();
    }
}
