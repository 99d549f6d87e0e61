/*
 * Lets the user pick a knowledge collection and attach it to the meeting being created or updated.
 * The embedded selector reports each choice through KnowledgeCollectionChanged, which stores it.
 * Because that handler runs as an EventCallback, the component then re-renders, which enables the
 * Add button. Clicking the button hands the stored collection to the meeting view model and then
 * closes the selector drawer. After render, the container's top offset is measured, so the paper's
 * height fills the remaining viewport.
 */
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings
{
    public class MeetingKCSelector : NowComponent, IDisposable
    {
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        [Inject]
        ICreateOrUpdateMeetingViewModel viewModel { get; set; } = default!;

        [Inject]
        private IDrawerManager drawerManager { get; set; } = default!;

        int _containerTop = 0;
        private string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";
        /// <summary>
        /// Null until the selector reports its first choice. The Add button is disabled while this
        /// is null, so AddCollectionOnClick is normally reached only with a value.
        /// </summary>
        private KnowledgeCollectionDM? selectedKnowledgeCollection;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            // This fixed id must match the one passed to GetTopOfElementById in
            // OnAfterRenderAsync.
            builder.AddComponentParameter(1, "id", "meeting-kcselector-container");
            builder.AddComponentParameter(2, "Height", _containerHeight);
            builder.AddComponentParameter(3, "Class", "d-flex flex-column");
            builder.AddComponentParameter(4, "Outlined", false);
            builder.AddComponentParameter(5, "Elevation", 0);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderPaperContent);
            builder.CloseComponent();
        }

        private void RenderPaperContent(RenderTreeBuilder paper)
        {
            paper.OpenComponent<KnowledgeCollectionSelector>(0);
            paper.AddComponentParameter(1, "KnowledgeCollectionSelected", EventCallback.Factory.Create<KnowledgeCollectionDM>(this, KnowledgeCollectionChanged));
            paper.CloseComponent();

            paper.OpenComponent<MudSpacer>(10);
            paper.CloseComponent();

            paper.OpenComponent<MudStack>(20);
            paper.AddComponentParameter(21, "Row", true);
            paper.AddComponentParameter(22, "Justify", (Justify?)Justify.FlexEnd);
            paper.AddComponentParameter(23, "Class", "ma-4 flex-initial");
            paper.AddComponentParameter(24, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<MudButton>(0);
                buttons.AddComponentParameter(1, "Variant", Variant.Filled);
                buttons.AddComponentParameter(2, "Color", Color.Primary);
                buttons.AddComponentParameter(3, "Style", "background-color:var(--mud-palette-info-darken);");
                buttons.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCollectionOnClick));
                buttons.AddComponentParameter(5, "Disabled", selectedKnowledgeCollection == null);
                buttons.AddComponentParameter(6, "ChildContent", (RenderFragment)(button => button.AddContent(0, Strings.AddToCollection)));
                buttons.CloseComponent();
            }));
            paper.CloseComponent();
        }

        protected override void OnInitialized()
        {
            base.InitializeTracking("meetings", "selector");
            this.StartProcessingViewportSizeChanges();
        }

        public void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Only the first render is followed by a forced re-render, so that is when the measured
        /// offset reaches _containerHeight. Later changes wait for the next render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            _containerTop = await JS.InvokeAsync<int>("GetTopOfElementById", "meeting-kcselector-container");
            if (firstRender)
            {
                StateHasChanged();
            }
        }

        private void KnowledgeCollectionChanged(KnowledgeCollectionDM kc)
        {
            selectedKnowledgeCollection = kc;
        }

        /// <summary>
        /// The view model receives the collection before the drawer is asked to close.
        /// </summary>
        private void AddCollectionOnClick()
        {
            viewModel.SetKnowledgeCollection(selectedKnowledgeCollection);
            drawerManager.CloseMeetingKCSelectorDrawer();
        }
    }
}
