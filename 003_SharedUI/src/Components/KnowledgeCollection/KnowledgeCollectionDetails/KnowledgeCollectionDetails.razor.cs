/*
 * Shows one knowledge collection's details. Each time parameters are set, the
 * CurrentKnowledgeCollection parameter is handed to the view model, and rendering reads the
 * collection back from viewModel.CurrentKnowledgeCollection. A loader shows until the view model
 * has one and is not busy. The view also holds action buttons, a description field that is saved
 * on blur, a generate-report button in the browser and an Activity tab with the collection
 * timeline. Choosing an item type either navigates to the capture page for images or opens the
 * action drawer for any other type. PreviewMode hides the interactive parts and disables editing.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails;

public class KnowledgeCollectionDetails : NowComponent, IDisposable
{
    [Inject]
    private NavigationManager navMan { get; set; } = null!;

    [Inject]
    private IDrawerManager drawerManager { get; set; } = null!;

    [Inject]
    private IKnowledgeCollectionDetailsViewModel viewModel { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; } = null!;

    [Parameter]
    public bool PreviewMode { get; set; }

    /// <summary>
    /// Comes from the view model, not the parameter, so it can be null until
    /// SetCurrentKnowledgeCollectionCommand has stored a collection.
    /// </summary>
    private KnowledgeCollectionDM? CollectionDetails => viewModel.CurrentKnowledgeCollection;

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "details", "details");
        SetBindingContext(viewModel);
        // Breakpoint tracking is what keeps LayoutViewModel.IsMobile current for the Compact flag
        // on the action buttons.
        StartProcessingBreakpointChanges();
    }

    public void Dispose()
    {
        // Only delegates to the base component's Dispose.
        base.Dispose();
    }

    protected override void OnParametersSet()
    {
        // Blazor calls this after OnInitialized and again on every parameter update, so the
        // command runs each time the parent re-renders, even with the same collection.
        viewModel.SetCurrentKnowledgeCollectionCommand.Execute(CurrentKnowledgeCollection);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The loader and the main stack use different sequence numbers (0 and 1), so switching
        // between them replaces the subtree rather than diffing it.
        if (viewModel.IsBusy || CollectionDetails == null)
        {
            builder.OpenComponent<IndeterminateLoader>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(1);
        // For example, PreviewMode true gives Class "px-4", and false gives an empty class.
        builder.AddComponentParameter(2, "Class", PreviewMode ? "px-4" : string.Empty);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            // Buttons are hidden only for the Closed state. The description field below is
            // disabled for every state other than Open, so a state that is neither shows buttons
            // next to a disabled field.
            if (!PreviewMode && !CollectionDetails!.State.Equals(KnowledgeCollectionStateDM.Closed))
            {
                content.OpenComponent<KnowledgeActionSelectorButtons>(4);
                content.AddComponentParameter(5, "KnowledgeCollectionId", CollectionDetails!.Id);
                content.AddComponentParameter(6, "RenderAsButtons", true);
                content.AddComponentParameter(7, "Compact", LayoutViewModel.IsMobile);
                content.AddComponentParameter(8, "CanUpload", viewModel.CanUpload);
                // Selecting an item type calls ShowActionDrawer with that type.
                content.AddComponentParameter(9, "OnSelected", EventCallback.Factory.Create<KnowledgeItemTypeDM>(this, ShowActionDrawer));
                content.CloseComponent();
            }

            content.OpenComponent<MudTextField<string>>(10);
            content.AddComponentParameter(11, "id", BuildId("summary"));
            content.AddComponentParameter(12, "Style", "background-color: var(--mud-palette-surface);");
            content.AddComponentParameter(13, "Label", Strings.Description);
            content.AddComponentParameter(14, "Variant", Variant.Outlined);
            content.AddComponentParameter(15, "Lines", 3);
            content.AddComponentParameter(16, "Disabled", CollectionDetails!.State != KnowledgeCollectionStateDM.Open || PreviewMode);
            // Typing only updates viewModel.Summary through ValueChanged. Persisting happens when
            // focus leaves the field, through UpdateSummary.
            content.AddComponentParameter(17, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, UpdateSummary));
            content.AddComponentParameter(18, "Value", viewModel.Summary);
            content.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                viewModel.Summary = value;
            }));
            content.CloseComponent();

            // OperatingSystem.IsBrowser is true only when running on WebAssembly in a browser, so
            // native hosts never get the report button.
            if (!PreviewMode && OperatingSystem.IsBrowser())
            {
                content.OpenComponent<MudStack>(20);
                content.AddComponentParameter(21, "Row", true);
                content.AddComponentParameter(22, "Justify", (Justify?)Justify.FlexEnd);
                content.AddComponentParameter(23, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(24);
                    buttons.AddComponentParameter(25, "id", BuildId("generateReportBtn"));
                    buttons.AddComponentParameter(26, "Color", Color.Info);
                    buttons.AddComponentParameter(27, "DropShadow", false);
                    buttons.AddComponentParameter(28, "Variant", Variant.Outlined);
                    // CanExecute is evaluated only when this fragment renders, so the disabled
                    // state changes only after a re-render.
                    buttons.AddComponentParameter(29, "Disabled", !viewModel.GenerateReportCommand.CanExecute(null));
                    buttons.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateReport));
                    buttons.AddComponentParameter(31, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(32, Strings.GenerateReport);
                    }));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }

            content.OpenElement(33, "div");
            content.AddAttribute(34, "class", "knowledge-collection-tabs-container");
            content.OpenComponent<MudTabs>(36);
            // KeepPanelsAlive keeps the timeline panel's content mounted when tabs switch, instead
            // of rebuilding it.
            content.AddComponentParameter(37, "KeepPanelsAlive", true);
            content.AddComponentParameter(38, "Rounded", true);
            content.AddComponentParameter(39, "Color", Color.Transparent);
            content.AddComponentParameter(40, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(41, "MinimumTabWidth", "80px");
            content.AddComponentParameter(42, "PanelClass", "px-0 pt-4");
            content.AddComponentParameter(43, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(44);
                tabs.AddComponentParameter(45, "Text", Strings.Activity);
                tabs.AddComponentParameter(46, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<CollectionItemsTimeline>(47);
                    // Passes the view model's collection, not the raw parameter.
                    panel.AddComponentParameter(48, "CurrentKnowledgeCollection", CollectionDetails);
                    panel.AddComponentParameter(49, "PreviewMode", PreviewMode);
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    #region Events

    /// <summary>
    /// Show the appropriate new item drawer if an item type was selected
    /// </summary>
    private async Task ShowActionDrawer(KnowledgeItemTypeDM knowledgeItemType)
    {
        // Guards against a selection arriving before the view model holds a collection; in that
        // case nothing happens.
        if (CollectionDetails != null)
        {
            if (knowledgeItemType == KnowledgeItemTypeDM.Image)
            {
                // Image items leave this view for /capture/{id}. The false arguments mean no full
                // page reload and a new history entry.
                navMan.NavigateTo($"/capture/{CollectionDetails.Id}", false, false);
            }
            else
            {
                // Open drawers are closed before the action drawer opens for the chosen type and
                // this collection's id.
                await drawerManager.CloseOpenDrawersAsync();
                await drawerManager.OpenKnowledgeActionDrawerAsync(knowledgeItemType, null, CollectionDetails.Id);
            }
        }
    }

    private async Task UpdateSummary()
    {
        // Takes no argument; the edited text is already in viewModel.Summary from ValueChanged.
        await viewModel.UpdateSummaryCommand.ExecuteAsync(null);
    }

    private async Task GenerateReport()
    {
        // The report command receives the white-label brand as its parameter.
        await viewModel.GenerateReportCommand.ExecuteAsync(WhiteLabelling.WhiteLabelling.Brand);
    }

    #endregion Events
    
}
