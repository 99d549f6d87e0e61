using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ManagedMetadata
{
    /// <summary>
    /// This component displays and manages managed metadata tags associated with a knowledge collection item (folder or image).
    /// </summary>
    /// <remarks>
    /// This component displays a <see cref="MudChip{T}"/> of type string for each tag returned by the view model's <see cref="IKnowledgeCollectionManagedMetadataTagsViewModel.MetadataTags"/> collection property,
    /// along with an 'add tag' <see cref="MudChip{T}"/> whose popover displays a <see cref="NOWAutocomplete{T}"/> to enter in a new tag.
    /// </remarks>
    public class ManagedMetadataTags : NowComponent, IDisposable
    {
        #region Injections

        /// <summary>
        /// This component's view model
        /// </summary>
        [Inject]
        private IKnowledgeCollectionManagedMetadataTagsViewModel viewModel { get; set; } = null!;

        #endregion Injections

        #region Probably-public properties or methods

        /// <summary>
        /// The knowledge collection id containing the item
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string CollectionId { get; set; } = string.Empty;

        /// <summary>
        /// The knowledge collection item id (image)
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string ItemId { get; set; } = string.Empty;

        /// <summary>
        /// If set to true, this component will display its display-eligible items in a column instead of a row.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public bool IsVertical { get; set; }

        #endregion Probably-public properties or methods

        #region Probably-private properties or methods

        private const string _popoverStyles =
            "<style>\n" +
            "    .addtag-popover {\n" +
            "        z-index: calc(var(--mud-zindex-dialog) + 5) !important;\n" +
            "    }\n\n" +
            "    .addtag-popover-centered {\n" +
            "        position: fixed;\n" +
            "        left: 50% !important;\n" +
            "        transform: translateX(-50%);\n" +
            "    }\n\n" +
            "    .addtag-autocomplete-popover {\n" +
            "        z-index: calc(var(--mud-zindex-dialog) + 6) !important;\n" +
            "    }\n" +
            "</style>\n\n";

        private string _popoverClass
        {
            get
            {
                return LayoutViewModel.CurrentBreakpoint <= Breakpoint.Xs ? "addtag-popover addtag-popover-centered" : "addtag-popover";
            }
        }

        private bool _isCompact => !IsVertical && LayoutViewModel.CurrentBreakpoint <= Breakpoint.Xs;

        private int _maxTagsToDisplay => _isCompact ? 1 : viewModel.MetadataTags.Count;

        private int _numExtraTags => viewModel.MetadataTags.Count - _maxTagsToDisplay;

        private string _numExtraTagsString => $"+{_numExtraTags}";

        private bool _showAddTagsPopover = false;
        private Wrap _tagsRowWrap => _isCompact ? Wrap.NoWrap : Wrap.Wrap;

        #endregion Probably-private properties or methods

        #region Rendering

        /// <inheritdoc />
        /// <remarks>
        /// Renders a row with the 'Tags' title, the tag chips (or a loader while the first tags are loading), the count of hidden tags
        /// and the 'add tag' chip with its autocomplete popover.
        /// </remarks>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, _popoverStyles);
            builder.OpenComponent<MudStack>(1);
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Spacing", 1);
            builder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(5, "Wrap", (Wrap?)_tagsRowWrap);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<MudText>(7);
                rowBuilder.AddComponentParameter(8, "Typo", IsVertical ? Typo.body1 : Typo.body2);
                rowBuilder.AddComponentParameter(9, "Class", "fw-bold");
                rowBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(11, Strings.Tags)));
                rowBuilder.CloseComponent();

                if (viewModel.IsBusy && viewModel.MetadataTags.Count == 0)
                {
                    if (IsVertical)
                    {
                        rowBuilder.OpenComponent<IndeterminateLoader>(12);
                        rowBuilder.CloseComponent();
                    }
                    else
                    {
                        rowBuilder.OpenComponent<MudProgressCircular>(13);
                        rowBuilder.AddComponentParameter(14, "Indeterminate", true);
                        rowBuilder.AddComponentParameter(15, "Style", "width: 32px; height: 32px;");
                        rowBuilder.CloseComponent();
                    }

                    return;
                }

                if (IsVertical)
                {
                    rowBuilder.OpenComponent<MudFlexBreak>(16);
                    rowBuilder.CloseComponent();
                }

                foreach (var tag in viewModel.MetadataTags.Take(_maxTagsToDisplay))
                {
                    rowBuilder.OpenElement(17, "div");
                    rowBuilder.AddAttribute(18, "style", "position: relative");
                    rowBuilder.OpenComponent<MudChip<string>>(20);
                    rowBuilder.AddComponentParameter(21, "Variant", (Variant?)Variant.Outlined);
                    rowBuilder.AddComponentParameter(22, "Text", tag.Name);
                    rowBuilder.AddComponentParameter(23, "Disabled", !tag.IsSaved);
                    rowBuilder.AddComponentParameter(24, "Color", (Color?)Color.Info);
                    rowBuilder.AddComponentParameter(25, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, RemoveTagAsync));
                    rowBuilder.AddComponentParameter(26, "CloseIcon", Icons.Material.Filled.Close);
                    rowBuilder.AddComponentParameter(27, "Size", (Size?)Size.Small);
                    rowBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(chipBuilder =>
                    {
                        chipBuilder.OpenElement(29, "div");
                        chipBuilder.AddAttribute(30, "style", "white-space: nowrap; overflow: hidden; text-overflow: ellipsis; max-width: 100px;");
                        chipBuilder.AddContent(32, tag.Name);
                        chipBuilder.CloseElement();
                    }));
                    rowBuilder.CloseComponent();

                    if (!tag.IsSaved)
                    {
                        rowBuilder.OpenComponent<MudProgressCircular>(33);
                        rowBuilder.AddComponentParameter(34, "Indeterminate", true);
                        rowBuilder.AddComponentParameter(35, "Style", "position: absolute; width: 22px; height: 22px; top: calc(50% - 11px); left: calc(50% - 11px);");
                        rowBuilder.CloseComponent();
                    }

                    rowBuilder.CloseElement();
                }

                if (_numExtraTags > 0)
                {
                    rowBuilder.OpenComponent<MudText>(36);
                    rowBuilder.AddComponentParameter(37, "Typo", Typo.body2);
                    rowBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(extraBuilder => extraBuilder.AddContent(39, _numExtraTagsString)));
                    rowBuilder.CloseComponent();
                }

                rowBuilder.OpenComponent<MudPaper>(40);
                rowBuilder.AddComponentParameter(41, "Elevation", 0);
                rowBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<MudChip<string>>(43);
                    paperBuilder.AddComponentParameter(44, "id", BuildId("addTagBtn"));
                    paperBuilder.AddComponentParameter(45, "Variant", (Variant?)Variant.Filled);
                    paperBuilder.AddComponentParameter(46, "Text", Strings.Add);
                    paperBuilder.AddComponentParameter(47, "Icon", Icons.Material.Filled.Add);
                    paperBuilder.AddComponentParameter(48, "Color", (Color?)Color.Info);
                    paperBuilder.AddComponentParameter(49, "Size", (Size?)Size.Small);
                    paperBuilder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddTagsButtonClicked));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudOverlay>(52);
                    paperBuilder.AddComponentParameter(53, "AutoClose", true);
                    paperBuilder.AddComponentParameter(54, "Visible", _showAddTagsPopover);
                    paperBuilder.AddComponentParameter(55, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _showAddTagsPopover = value));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudPopover>(57);
                    paperBuilder.AddComponentParameter(58, "Open", _showAddTagsPopover);
                    paperBuilder.AddComponentParameter(59, "AnchorOrigin", Origin.BottomCenter);
                    paperBuilder.AddComponentParameter(60, "TransformOrigin", Origin.TopLeft);
                    paperBuilder.AddComponentParameter(61, "OverflowBehavior", OverflowBehavior.FlipAlways);
                    paperBuilder.AddComponentParameter(62, "Class", _popoverClass);
                    paperBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(popoverBuilder =>
                    {
                        popoverBuilder.OpenComponent<MudPaper>(64);
                        popoverBuilder.AddComponentParameter(65, "Class", "m-3");
                        popoverBuilder.AddComponentParameter(66, "Style", "min-width:300px;");
                        popoverBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(popoverPaperBuilder =>
                        {
                            popoverPaperBuilder.OpenComponent<MudFocusTrap>(68);
                            popoverPaperBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(trapBuilder =>
                            {
                                trapBuilder.OpenComponent<NOWAutocomplete<string>>(70);
                                trapBuilder.AddComponentParameter(71, "Id", BuildId("addtagautocomplete"));
                                trapBuilder.AddComponentParameter(72, "PopoverClass", "addtag-autocomplete-popover");
                                trapBuilder.AddComponentParameter(73, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchForMetadataTagsAsync));
                                trapBuilder.AddComponentParameter(74, "OnItemSelected", EventCallback.Factory.Create<string>(this, async (string selectedValue) => await OnAddTagItemSelectedAsync(selectedValue)));
                                trapBuilder.AddComponentParameter(75, "OnCancelled", EventCallback.Factory.Create(this, OnAddTagCancelled));
                                trapBuilder.AddComponentParameter(76, "Validation", new Func<string, IEnumerable<string>>(ValidateTag));
                                trapBuilder.CloseComponent();
                            }));
                            popoverPaperBuilder.CloseComponent();
                        }));
                        popoverBuilder.CloseComponent();
                    }));
                    paperBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion Rendering

        #region Mostly boilerplate
        // These methods have mostly standard boilerplate code and some custom items that are easy to customize.

        #region Overrides

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            InitializeTracking("image", "viewerDialog", "metadata", "tags");
            SetBindingContext(viewModel);

            StartProcessingBreakpointChanges();
        }

        /// <inheritdoc />
        /// <remarks>
        /// Looks at whether or not any of our collection/item parameters have changed and sets the view model's corresponding properties respectively.
        /// Once they are updated, we refresh the view model with the latest data.
        /// </remarks>
        protected override async Task OnParametersSetAsync()
        {
            if ((!string.IsNullOrEmpty(CollectionId) && CollectionId != viewModel.CurrentKnowledgeCollectionId)
                || (!string.IsNullOrEmpty(ItemId) && ItemId != viewModel.CurrentKnowledgeItemId))
            {
                viewModel.CurrentKnowledgeCollectionId = CollectionId;
                viewModel.CurrentKnowledgeItemId = ItemId;
                await viewModel.RefreshMetadataTagsCommand.ExecuteAsync(null);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            base.Dispose();
        }

        #endregion Overrides

        #region Button and interaction logic

        /// <summary>
        /// Handles add tag autocomplete when an autocomplete OnItemSelected event occurs (the user picked an item in the list or hit 'enter').
        /// </summary>
        /// <param name="selectedValue">The string value of the current autocomplete selection</param>
        private async Task OnAddTagItemSelectedAsync(string? selectedValue)
        {
            _showAddTagsPopover = false;

            // Show chip greyed
            InvokeStateHasChanged();

            var tag = new ManagedMetadataTagDM { Name = selectedValue!.Trim() };

            if (!string.IsNullOrEmpty(tag.Name))
            {
                await viewModel.UpdateMetadataTagCommand.ExecuteAsync(new UpdateMetadataTagsArgsDM { AffectedTag = tag, Adding = true });
            }
        }

        /// <summary>
        /// Handles add tag autocomplete when an autocomplete OnCancelled event occurs (the user hit Esc or otherwise escaped the autocomplete)
        /// </summary>
        private void OnAddTagCancelled()
        {
            _showAddTagsPopover = false;

            InvokeStateHasChanged();
        }

        private void OnAddTagsButtonClicked()
        {
            _showAddTagsPopover = true;
        }

        private async Task RemoveTagAsync(MudChip<string> chip)
        {
            string tagName = chip.Text!;

            if (!string.IsNullOrEmpty(tagName))
            {
                var tag = viewModel.MetadataTags.FirstOrDefault(tag => tag.Name == tagName);
                await viewModel.UpdateMetadataTagCommand.ExecuteAsync(new UpdateMetadataTagsArgsDM { AffectedTag = tag!, Adding = false });
            }
        }

        #endregion Button and interaction logic

        #region Method used by autocompletes changes
        // These methods contain application-specific logic used either by the autocompletes.

        /// <summary>
        /// Handles autocomplete queries to display available items matching the user's search term
        /// </summary>
        /// <param name="searchTerm">The search term the user is typing</param>
        /// <returns>An IEnumerable containing elements matching the user search (first) or all elements</returns>
        private async Task<IEnumerable<string>> SearchForMetadataTagsAsync(string? searchTerm, CancellationToken cancellationToken)
        {
            return await viewModel.SearchForMetadataTagsAsync(searchTerm, cancellationToken);
        }

        /// <summary>
        /// Func passed to autocompletes to validate their input
        /// </summary>
        /// <param name="tag">The tag string to check</param>
        /// <returns>An enumerable collection of strings, each containing an error message if the string fails one or more validation checks.</returns>
        private IEnumerable<string> ValidateTag(string? tag)
        {
            List<string> errors = [];

            if (tag is not null && string.IsNullOrEmpty(tag.Trim()))
            {
                errors.Add(Strings.TagCannotBeEmpty);
            }

            return errors;
        }

        #endregion Method used by autocompletes changes
        #endregion Mostly boilerplate
    }
}
