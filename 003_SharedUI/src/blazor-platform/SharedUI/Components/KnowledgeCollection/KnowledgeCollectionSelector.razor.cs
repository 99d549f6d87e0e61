/*
 * Renders a collection picker with a toolbar and a scrollable list. The toolbar switches between a
 * search field and a pair of search/new buttons. The list area is a paper whose height is sized
 * from JavaScript after the first render. Selecting a card, or creating a new collection, records
 * it as the current choice and reports it through KnowledgeCollectionSelected. The injected view
 * model runs the searches and the creation, and holds the search term. When IsKnowledgeAction is
 * set, the component also tells the drawer manager its context and listens for drawer open changes
 * until it is disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.VisualStudio.Threading;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
    public partial class KnowledgeCollectionSelector : NowComponent, IDisposable
    {
        [Inject] private NavigationManager navMan { get; set; }
        [Inject] private IDrawerManager drawerManager { get; set; }
        [Inject] private IKnowledgeCollectionsViewModel viewModel { get; set; }

        [Parameter] public EventCallback<KnowledgeCollectionDM> KnowledgeCollectionSelected { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Parameter] public bool IsKnowledgeAction { get; set; }

        /// <summary>
        /// Subtracted from the viewport height together with the paper's top offset, so the list
        /// fills what is left of the viewport.
        /// </summary>
        private readonly string _toolBarHeight = "72px";
        /// <summary>
        /// Empty until the first render finishes, so the paper starts without a height limit.
        /// OnAfterRenderAsync then replaces it with a CSS calc expression.
        /// </summary>
        private string _maxCollectionHeight = string.Empty;
        /// <summary>
        /// Starts as a non-null empty instance so IsSelected can compare Ids before the user has
        /// picked anything.
        /// </summary>
        private KnowledgeCollectionDM selectedCollection = new KnowledgeCollectionDM();
        /// <summary>
        /// Chooses which toolbar the render tree builds: the search field with a back button, or
        /// the search and New buttons.
        /// </summary>
        private bool _searchEnabled = false;

        /// <summary>
        /// The sequence numbers are fixed constants, and each branch uses its own range. Blazor's
        /// diffing matches elements by these numbers, so reusing a number across branches would
        /// make it treat different elements as the same.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 0);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudStack>(3);
                stackBuilder.AddComponentParameter(4, "Spacing", 0);
                stackBuilder.AddComponentParameter(5, "Row", true);
                stackBuilder.AddComponentParameter(6, "AlignItems", (AlignItems?)AlignItems.Center);
                stackBuilder.AddComponentParameter(7, "Class", "my-3");
                stackBuilder.AddComponentParameter(8, "Style", "height: 62px");
                stackBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(toolBarBuilder =>
                {
                    // In search mode, a back button and a focus-trapped text field replace the
                    // normal buttons. The return ends this fragment early, so the search and New
                    // buttons are not rendered as well.
                    if (_searchEnabled)
                    {
                        toolBarBuilder.OpenComponent<MudFab>(10);
                        toolBarBuilder.AddComponentParameter(11, "Size", Size.Small);
                        toolBarBuilder.AddComponentParameter(12, "Style", "width: fit-content; background-color: transparent");
                        toolBarBuilder.AddComponentParameter(13, "DropShadow", false);
                        toolBarBuilder.AddComponentParameter(14, "Label", " ");
                        toolBarBuilder.AddComponentParameter(15, "StartIcon", Icons.Material.Filled.ArrowBack);
                        toolBarBuilder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnableSearch(false)));
                        toolBarBuilder.CloseComponent();
                        // The focus trap with DefaultFocus.FirstChild moves focus into the search
                        // field as soon as search mode opens.
                        toolBarBuilder.OpenComponent<MudFocusTrap>(18);
                        toolBarBuilder.AddComponentParameter(19, "DefaultFocus", DefaultFocus.FirstChild);
                        toolBarBuilder.AddComponentParameter(20, "Style", "flex-grow: 1");
                        toolBarBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(searchBuilder =>
                        {
                            searchBuilder.OpenComponent<MudTextField<string>>(22);
                            searchBuilder.AddComponentParameter(23, "id", BuildId("searchCollections"));
                            searchBuilder.AddComponentParameter(24, "Margin", Margin.Dense);
                            searchBuilder.AddComponentParameter(25, "Placeholder", Strings.Search);
                            searchBuilder.AddComponentParameter(26, "Adornment", Adornment.Start);
                            searchBuilder.AddComponentParameter(27, "AdornmentIcon", Icons.Material.Filled.Search);
                            // Clearing the field leaves search mode, the same as pressing the back
                            // button.
                            searchBuilder.AddComponentParameter(28, "OnClearButtonClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnableSearch(false)));
                            searchBuilder.AddComponentParameter(29, "FullWidth", false);
                            // Immediate is false and the debounce is 500 ms. So ValueChanged only
                            // updates viewModel.SearchTerm, and the search command runs once
                            // typing pauses, not on every keystroke.
                            searchBuilder.AddComponentParameter(30, "Immediate", false);
                            searchBuilder.AddComponentParameter(31, "Underline", false);
                            searchBuilder.AddComponentParameter(32, "Variant", Variant.Outlined);
                            searchBuilder.AddComponentParameter(33, "Clearable", true);
                            searchBuilder.AddComponentParameter(34, "DebounceInterval", 500d);
                            searchBuilder.AddComponentParameter(35, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, () => viewModel.SearchCollectionsCommand.ExecuteAsync(null)));
                            searchBuilder.AddComponentParameter(36, "Value", viewModel.SearchTerm);
                            searchBuilder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => viewModel.SearchTerm = value));
                            searchBuilder.CloseComponent();
                        }));
                        toolBarBuilder.CloseComponent();
                        return;
                    }
                    toolBarBuilder.OpenComponent<MudFab>(38);
                    toolBarBuilder.AddComponentParameter(39, "id", BuildId("searchCollectionsBtn"));
                    toolBarBuilder.AddComponentParameter(40, "Size", Size.Small);
                    toolBarBuilder.AddComponentParameter(41, "Style", "width: fit-content; background-color: transparent");
                    toolBarBuilder.AddComponentParameter(42, "DropShadow", false);
                    toolBarBuilder.AddComponentParameter(43, "Label", " ");
                    toolBarBuilder.AddComponentParameter(44, "StartIcon", Icons.Material.Filled.Search);
                    toolBarBuilder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnableSearch(true)));
                    toolBarBuilder.CloseComponent();
                    toolBarBuilder.OpenComponent<MudFab>(47);
                    toolBarBuilder.AddComponentParameter(48, "id", BuildId("newCollectionBtn"));
                    toolBarBuilder.AddComponentParameter(49, "Size", Size.Small);
                    toolBarBuilder.AddComponentParameter(50, "Style", "width: fit-content");
                    toolBarBuilder.AddComponentParameter(51, "DropShadow", false);
                    toolBarBuilder.AddComponentParameter(52, "Label", Strings.New);
                    toolBarBuilder.AddComponentParameter(53, "StartIcon", Icons.Material.Filled.Add);
                    toolBarBuilder.AddComponentParameter(54, "Color", Color.Surface);
                    toolBarBuilder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await NewKnowledgeCollection()));
                    toolBarBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
                stackBuilder.OpenComponent<MudPaper>(57);
                stackBuilder.AddComponentParameter(58, "Class", "overflow-auto p-3");
                stackBuilder.AddComponentParameter(59, "Outlined", false);
                stackBuilder.AddComponentParameter(60, "Elevation", 0);
                // Height and MaxHeight share the computed value, so the paper keeps a fixed size
                // and its overflow-auto class scrolls the cards inside it.
                stackBuilder.AddComponentParameter(61, "Height", _maxCollectionHeight);
                stackBuilder.AddComponentParameter(62, "MaxHeight", _maxCollectionHeight);
                stackBuilder.AddComponentParameter(63, "id", BuildId("SelectedKnowledgeCollectionPaper"));
                stackBuilder.AddAttribute(64, "ChildContent", (RenderFragment)cce);
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one card per collection. The closure captures the collection, so a click selects
        /// that exact instance. IsSelected is evaluated each time the fragment renders, so the
        /// highlight follows selectedCollection.
        /// </summary>
        private RenderFragment CollectionCardContent(KnowledgeCollectionDM knowledgeCollection)
        {
            return cardBuilder =>
            {
                cardBuilder.OpenComponent<KnowledgeCollectionCard>(73);
                cardBuilder.AddComponentParameter(74, "CollectionDM", knowledgeCollection);
                cardBuilder.AddComponentParameter(75, "ShowAuthor", false);
                cardBuilder.AddComponentParameter(76, "OnClicked", EventCallback.Factory.Create<KnowledgeCollectionDM>(this, async () => await SelectKnowledgeCollectionAsync(knowledgeCollection)));
                cardBuilder.AddComponentParameter(77, "IsSelected", IsSelected(knowledgeCollection));
                cardBuilder.CloseComponent();
            };
        }

        /// <summary>
        /// Static fragment that shows the localized loading text, centered as a large heading.
        /// </summary>
        private static void LoadingContent(RenderTreeBuilder textBuilder)
        {
            textBuilder.OpenComponent<MudText>(79);
            textBuilder.AddComponentParameter(80, "Class", "my-10");
            textBuilder.AddComponentParameter(81, "Align", Align.Center);
            textBuilder.AddComponentParameter(82, "Typo", Typo.h5);
            textBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(84, Strings.Loading)));
            textBuilder.CloseComponent();
        }

        /// <summary>
        /// Same layout as LoadingContent, but it shows the localized text for having no
        /// collections.
        /// </summary>
        private static void NoCollectionsContent(RenderTreeBuilder textBuilder)
        {
            textBuilder.OpenComponent<MudText>(86);
            textBuilder.AddComponentParameter(87, "Class", "my-10");
            textBuilder.AddComponentParameter(88, "Align", Align.Center);
            textBuilder.AddComponentParameter(89, "Typo", Typo.h5);
            textBuilder.AddAttribute(90, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(91, Strings.NoCollections)));
            textBuilder.CloseComponent();
        }

        /// <summary>
        /// The binding context is set before the first search runs, and viewport tracking starts
        /// before the first render. The drawer context is only announced when the component is used
        /// as a knowledge action.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            InitializeTracking("collection", "selector");
            SetBindingContext(viewModel);
            StartProcessingViewportSizeChanges();
            if(IsKnowledgeAction)
            {
                drawerManager.OnKnowledgeActionContextChanged(KnowledgeActionContext.SelectCollection);
            }
            await viewModel.SearchCollectionsCommand.ExecuteAsync(null);
        }
        /// <summary>
        /// The unsubscribe depends on the same IsKnowledgeAction check as the subscription in
        /// OnAfterRenderAsync. This keeps the drawer manager from holding a handler for a disposed
        /// component.
        /// </summary>
        public void Dispose()
        {
            if(IsKnowledgeAction)
            {
                drawerManager.OnKnowledgeActionDrawerOpenChangedAsync -= HandleCollectionSelectorDrawerOpenChanged;
            }
            base.Dispose();
        }

        /// <summary>
        /// The paper's top position only exists in the DOM after the first render, so the height is
        /// computed here and not during initialization. For example, if the paper's top is at 120
        /// px, the result is calc(viewport height - 120px - 72px). StateHasChanged is needed to
        /// apply the new height in a second render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var topOfPaperY = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("SelectedKnowledgeCollectionPaper"));
                _maxCollectionHeight = $"calc({LayoutViewModel.ViewportHeightStr} - {topOfPaperY}px - {_toolBarHeight})";
                StateHasChanged();
                if(IsKnowledgeAction)
                {
                    drawerManager.OnKnowledgeActionDrawerOpenChangedAsync += HandleCollectionSelectorDrawerOpenChanged;
                }
            }
        }

        /// <summary>
        /// The choice is stored before the parent is notified, so cards re-rendered as a result
        /// already show the new selection.
        /// </summary>
        private async Task SelectKnowledgeCollectionAsync(KnowledgeCollectionDM knowledgeCollection)
        {
            selectedCollection = knowledgeCollection;
            await KnowledgeCollectionSelected.InvokeAsync(selectedCollection);
        }

        /// <summary>
        /// Turning search on only changes the toolbar. Turning it off reruns the search command
        /// with whatever term the view model currently holds, so the list is refreshed when the
        /// field closes.
        /// </summary>
        private async Task EnableSearch(bool enable)
        {
            _searchEnabled = enable;
            if(!_searchEnabled)
            {
                await viewModel.SearchCollectionsCommand.ExecuteAsync(null);
            }
        }

        /// <summary>
        /// Only a close event matters here. When the drawer closes, search mode is reset and the
        /// list is reloaded, so the selector starts fresh the next time it opens.
        /// </summary>
        private async Task HandleCollectionSelectorDrawerOpenChanged(object sender, DrawerEventArgs drawerEventArgs)
        {
            if(!drawerEventArgs.isOpen)
            {
                _searchEnabled = false;
                await viewModel.SearchCollectionsCommand.ExecuteAsync(null);
            }
        }
        /// <summary>
        /// The new collection is selected and reported to the parent only when the view model
        /// exposes one after the command runs. Otherwise nothing is selected.
        /// </summary>
        private async Task NewKnowledgeCollection()
        {
            await viewModel.CreateNewCollectionCommand.ExecuteAsync(false);
            if(viewModel.LastCreatedKnowledgeCollection != null)
            {
                await SelectKnowledgeCollectionAsync(viewModel.LastCreatedKnowledgeCollection);
            }
        }
        /// <summary>
        /// Matches by Id rather than by reference, so a collection object reloaded by a later
        /// search still shows as selected.
        /// </summary>
        private bool IsSelected(KnowledgeCollectionDM knowledgeCollection)
        {
            return selectedCollection.Id == knowledgeCollection.Id;
        }
    }
}
