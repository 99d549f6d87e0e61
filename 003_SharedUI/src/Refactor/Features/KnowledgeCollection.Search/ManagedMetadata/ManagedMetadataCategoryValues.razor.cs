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
    /// Represents a list of metadata category values applied to a managed metadata item
    /// </summary>
    public class ManagedMetadataCategoryValues : NowComponent, IDisposable
    {
        /// <summary>
        /// The collection ID of the item the category values belong to
        /// </summary>
        [Parameter, EditorRequired] public string CollectionId { get; set; } = string.Empty;

        /// <summary>
        /// The ID of the item the category values belong to
        /// </summary>
        [Parameter, EditorRequired] public string ItemId { get; set; } = string.Empty;

        /// <summary>
        /// Collection of metadata categories that can be assigned to from the item
        /// </summary>
        [Parameter, EditorRequired] public List<ManagedMetadataCategoryDM> MetadataCategories { get; set; } = [];

        /// <summary>
        /// Collection of metadata category values currently added to the item
        /// </summary>
        [Parameter, EditorRequired] public List<ManagedMetadataCategoryValueDM> CategoryValues { get; set; } = [];

        /// <summary>
        /// Display string shown above the list of metadata category values
        /// </summary>
        [Parameter] public string Title { get; set; } = Strings.Categories;

        /// <summary>
        /// Search function used to locate available metadata values
        /// </summary>
        [Parameter, EditorRequired]
        public Func<SearchMetadataCategoriesParameters, CancellationToken, Task<IEnumerable<ManagedMetadataCategoryValueDM>>>? SearchFunc { get; set; }

        /// <summary>
        /// Update function used to persist changes to the metadata category values
        /// </summary>
        [Parameter, EditorRequired]
        public Func<UpdateMetadataCategoryValuesArgsDM, Task>? UpdateFunc { get; set; }

        /// <summary>
        /// Default category ID to prepopulate in the search dialog
        /// </summary>
        [Parameter] public Guid? CategoryId { get; set; }

        /// <summary>
        /// Default category name to prepopulate in the search dialog
        /// </summary>
        [Parameter] public string? CategoryName { get; set; }

        /// <summary>
        /// Default category type to prepopulate in the search dialog
        /// </summary>
        [Parameter] public ManagedMetadataAcceptedCategoryValueTypesDM? CategoryType { get; set; }

        /// <summary>
        /// Indicates whether the component should display content vertically
        /// </summary>
        [Parameter] public bool IsVertical { get; set; } = false;

        /// <summary>
        /// Indicates whether the item is currently busy processing a request
        /// </summary>
        [Parameter] public bool IsBusy { get; set; } = false;

        // Tracks show/hide of the add category values dialog
        private bool _showAddCategoryValuesPopover = false;

        // CSS class applied to the add category values popover based on the layout viewmodel's current resolution breakpoint
        private string _popoverClass => LayoutViewModel.CurrentBreakpoint > MudBlazor.Breakpoint.Xs
            ? "addcategoryvalue-popover"
            : $"addcategoryvalue-popover addcategoryvalue-popover-centered";

        // Indicates whether compact mode styles/functionality should be applied (only display one metadata category value and limited functionality)
        private bool _isCompact => !IsVertical && LayoutViewModel.CurrentBreakpoint <= MudBlazor.Breakpoint.Xs;

        // Max number of category values to display in the row
        private int _maxCategoryValuesToDisplay => _isCompact ? 1 : CategoryValues.Count;

        // Number of extra category values that can't be displayed in the row
        private int _numExtraCategoryValues => CategoryValues.Count - _maxCategoryValuesToDisplay;

        // Display string for number of extra category values that can't be displayed in the row
        private string _numExtraCategoryValuesString => $"+{_numExtraCategoryValues}";

        // Wrap value for the category values row
        private MudBlazor.Wrap _categoryValuesRowWrap => _isCompact ? MudBlazor.Wrap.NoWrap : MudBlazor.Wrap.Wrap;

        // Collection of metadata categories that can be searched - ignores categories that can't accept new values like createdby or modifiedby
        private IEnumerable<ManagedMetadataCategoryDM> _searchableCategories => MetadataCategories.Where(cat => CategoryCanBeSearched(cat));

        // Indicates whether the add category value dialog button should be displayed
        private bool _canShowAddCategoryValueButton
        {
            get
            {
                if (!IsVertical)
                {
                    // Horizontal should always be displayed if there is at least one category that can be searched from
                    return _searchableCategories.Count() > 0;
                }

                // Vertical should be displayed only if the CategoryId passed in is searchable
                return CategoryId is not null ? MetadataCategories.FirstOrDefault(cat => (cat.Id == CategoryId) && CategoryCanBeSearched(cat)) is not null : false;
            }
        }

        // Indicates whether we need to show which category a category value display name belongs to in the autocomplete results list via the secondary text
        private bool _shouldShowCategoryNameInAutoComplete => CategoryId is null && _categoryToSearch is null;

        // Store the currently selected category to search on, is null if no search dialog has been opened
        ManagedMetadataCategoryDM? _categoryToSearch = null;

        // Stores the search results to check re: duplicate names
        IEnumerable<ManagedMetadataCategoryValueDM> _currSearchResults = [];

        // Validation error text to display in the autocomplete component
        private string _helperText = string.Empty;

        // Reference to the autocomplete component
        private NOWAutocomplete<ManagedMetadataCategoryValueDM>? _autoCompleteComponent = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0,
                "<style>\r\n" +
                "    .addcategoryvalue-popover {\r\n" +
                "        z-index: calc(var(--mud-zindex-dialog) + 5) !important;\r\n" +
                "    }\r\n\r\n" +
                "    .addcategoryvalue-popover-centered {\r\n" +
                "        position: fixed;\r\n" +
                "        left: 50% !important;\r\n" +
                "        transform: translateX(-50%);\r\n" +
                "    }\r\n\r\n" +
                "    .addcategoryvalue-autocomplete-popover {\r\n" +
                "        z-index: calc(var(--mud-zindex-dialog) + 6) !important;\r\n" +
                "    }\r\n" +
                "</style>\r\n\r\n");

            builder.OpenComponent<MudStack>(1);
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Spacing", 1);
            builder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(5, "Wrap", (MudBlazor.Wrap?)_categoryValuesRowWrap);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<MudText>(7);
                rowBuilder.AddComponentParameter(8, "Typo", Typo.body2);
                rowBuilder.AddComponentParameter(9, "Class", "fw-bold");
                rowBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(11, Title)));
                rowBuilder.CloseComponent();

                if (IsBusy && !IsVertical)
                {
                    rowBuilder.OpenComponent<MudProgressCircular>(12);
                    rowBuilder.AddComponentParameter(13, "Indeterminate", true);
                    rowBuilder.AddComponentParameter(14, "Style", "width: 32px; height: 32px;");
                    rowBuilder.CloseComponent();
                    return;
                }

                if (IsVertical)
                {
                    rowBuilder.OpenComponent<MudFlexBreak>(15);
                    rowBuilder.CloseComponent();
                }

                foreach (var categoryValue in CategoryValues.Take(_maxCategoryValuesToDisplay))
                {
                    rowBuilder.OpenElement(16, "div");
                    rowBuilder.AddAttribute(17, "style", "position: relative; max-width: 322px;");

                    rowBuilder.OpenComponent<MudChip<ManagedMetadataCategoryValueDM>>(18);
                    rowBuilder.AddComponentParameter(19, "Value", categoryValue);
                    rowBuilder.AddComponentParameter(20, "Variant", (Variant?)Variant.Outlined);
                    rowBuilder.AddComponentParameter(21, "Text", categoryValue.Name);
                    rowBuilder.AddComponentParameter(22, "Disabled", !categoryValue.IsSaved);
                    rowBuilder.AddComponentParameter(23, "Color", (Color?)Color.Info);
                    rowBuilder.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create<MudChip<ManagedMetadataCategoryValueDM>>(this, RemoveCategoryValueAsync));
                    rowBuilder.AddComponentParameter(25, "CloseIcon", Icons.Material.Filled.Close);
                    rowBuilder.AddComponentParameter(26, "Size", (Size?)Size.Small);
                    rowBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(chipBuilder =>
                    {
                        chipBuilder.OpenElement(28, "div");
                        chipBuilder.AddAttribute(29, "style", "white-space: nowrap; overflow: hidden; text-overflow: ellipsis;");
                        chipBuilder.AddContent(30, GetCategoryValueDisplayName(categoryValue));
                        chipBuilder.CloseElement();
                    }));
                    rowBuilder.CloseComponent();

                    if (!categoryValue.IsSaved)
                    {
                        rowBuilder.OpenComponent<MudProgressCircular>(31);
                        rowBuilder.AddComponentParameter(32, "Indeterminate", true);
                        rowBuilder.AddComponentParameter(33, "Style", "position: absolute; width: 22px; height: 22px; top: calc(50% - 11px); left: calc(50% - 11px);");
                        rowBuilder.CloseComponent();
                    }

                    rowBuilder.CloseElement();
                }

                if (_numExtraCategoryValues > 0)
                {
                    rowBuilder.OpenComponent<MudText>(34);
                    rowBuilder.AddComponentParameter(35, "Typo", Typo.body2);
                    rowBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(extraBuilder => extraBuilder.AddContent(37, _numExtraCategoryValuesString)));
                    rowBuilder.CloseComponent();
                }

                if (_canShowAddCategoryValueButton)
                {
                    rowBuilder.OpenComponent<MudPaper>(38);
                    rowBuilder.AddComponentParameter(39, "Elevation", 0);
                    rowBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(paperBuilder =>
                    {
                        paperBuilder.OpenComponent<MudChip<string>>(41);
                        paperBuilder.AddComponentParameter(42, "id", BuildId("addCategoryBtn"));
                        paperBuilder.AddComponentParameter(43, "Variant", (Variant?)Variant.Filled);
                        paperBuilder.AddComponentParameter(44, "Text", Strings.Add);
                        paperBuilder.AddComponentParameter(45, "Icon", Icons.Material.Filled.Add);
                        paperBuilder.AddComponentParameter(46, "Color", (Color?)Color.Info);
                        paperBuilder.AddComponentParameter(47, "Size", (Size?)Size.Small);
                        paperBuilder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddCategoryValueButtonClicked));
                        paperBuilder.CloseComponent();

                        paperBuilder.OpenComponent<MudOverlay>(50);
                        paperBuilder.AddComponentParameter(51, "AutoClose", true);
                        paperBuilder.AddComponentParameter(52, "Visible", _showAddCategoryValuesPopover);
                        paperBuilder.AddComponentParameter(53, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _showAddCategoryValuesPopover = value; }));
                        paperBuilder.CloseComponent();

                        paperBuilder.OpenComponent<MudPopover>(55);
                        paperBuilder.AddComponentParameter(56, "Open", _showAddCategoryValuesPopover);
                        paperBuilder.AddComponentParameter(57, "AnchorOrigin", Origin.BottomCenter);
                        paperBuilder.AddComponentParameter(58, "TransformOrigin", Origin.TopLeft);
                        paperBuilder.AddComponentParameter(59, "OverflowBehavior", OverflowBehavior.FlipAlways);
                        paperBuilder.AddComponentParameter(60, "Class", _popoverClass);
                        paperBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(popoverBuilder =>
                        {
                            popoverBuilder.OpenComponent<MudPaper>(62);
                            popoverBuilder.AddComponentParameter(63, "Elevation", 0);
                            popoverBuilder.AddComponentParameter(64, "Class", "m-3");
                            popoverBuilder.AddComponentParameter(65, "Style", "width: 300px");
                            popoverBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(contentBuilder =>
                            {
                                contentBuilder.OpenComponent<MudChipSet<ManagedMetadataCategoryDM>>(67);
                                contentBuilder.AddComponentParameter(68, "SelectionMode", SelectionMode.ToggleSelection);
                                contentBuilder.AddComponentParameter(69, "Variant", Variant.Text);
                                contentBuilder.AddComponentParameter(70, "Color", Color.Default);
                                contentBuilder.AddComponentParameter(71, "SelectedColor", Color.Primary);
                                contentBuilder.AddComponentParameter(72, "SelectedValue", _categoryToSearch);
                                contentBuilder.AddComponentParameter(73, "SelectedValueChanged", EventCallback.Factory.Create<ManagedMetadataCategoryDM?>(this, (ManagedMetadataCategoryDM? value) =>
                                {
                                    _categoryToSearch = value;
                                    AttemptSearchInvocation();
                                }));
                                contentBuilder.AddAttribute(74, "ChildContent", (RenderFragment)(chipSetBuilder =>
                                {
                                    if (!IsVertical)
                                    {
                                        foreach (var category in _searchableCategories)
                                        {
                                            chipSetBuilder.OpenComponent<MudChip<ManagedMetadataCategoryDM>>(75);
                                            chipSetBuilder.AddComponentParameter(76, "Value", category);
                                            chipSetBuilder.AddComponentParameter(77, "Text", category.Name);
                                            chipSetBuilder.CloseComponent();
                                        }
                                    }
                                }));
                                contentBuilder.CloseComponent();

                                contentBuilder.OpenComponent<MudFocusTrap>(79);
                                contentBuilder.AddAttribute(80, "ChildContent", (RenderFragment)(trapBuilder =>
                                {
                                    trapBuilder.OpenComponent<NOWAutocomplete<ManagedMetadataCategoryValueDM>>(81);
                                    trapBuilder.AddComponentParameter(82, "Id", BuildId("addcategoryvalueautocomplete"));
                                    trapBuilder.AddComponentParameter(83, "PopoverClass", "addcategoryvalue-autocomplete-popover");
                                    trapBuilder.AddComponentParameter(84, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ManagedMetadataCategoryValueDM>>>(SearchForMetadataCategoryValuesAsync));
                                    trapBuilder.AddComponentParameter(85, "OnItemSelected", EventCallback.Factory.Create<ManagedMetadataCategoryValueDM>(this, OnAddCategoryValueItemSelectedAsync));
                                    trapBuilder.AddComponentParameter(86, "OnCancelled", EventCallback.Factory.Create(this, OnAddCategoryValueCancelled));
                                    trapBuilder.AddComponentParameter(87, "ToStringFunc", new Func<ManagedMetadataCategoryValueDM, string>(cv => cv.Name));
                                    trapBuilder.AddComponentParameter(88, "ToStringFuncWithSecondaryText", new Func<ManagedMetadataCategoryValueDM, string>(cv =>
                                        MetadataCategories.FirstOrDefault(cat => cat.Id == cv.CategoryId)?.Name ?? Strings.Unknown));
                                    trapBuilder.AddComponentParameter(89, "FromStringFunc", new Func<string, ManagedMetadataCategoryValueDM>(str => new ManagedMetadataCategoryValueDM() { Name = str }));
                                    trapBuilder.AddComponentParameter(90, "Validation", new Func<ManagedMetadataCategoryValueDM, IEnumerable<string>>(ValidateCategoryValue));
                                    trapBuilder.AddComponentParameter(91, "CanTriggerSearchViaParent", true);
                                    trapBuilder.AddComponentParameter(92, "HelperText", _helperText);
                                    trapBuilder.AddComponentParameter(93, "ShouldShowSecondaryText", _shouldShowCategoryNameInAutoComplete);
                                    trapBuilder.AddComponentReferenceCapture(94, value => _autoCompleteComponent = (NOWAutocomplete<ManagedMetadataCategoryValueDM>)value);
                                    trapBuilder.CloseComponent();
                                }));
                                contentBuilder.CloseComponent();
                            }));
                            popoverBuilder.CloseComponent();
                        }));
                        paperBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("image", ["viewerDialog", "metadata", "categoryValues"]);
            StartProcessingBreakpointChanges();
        }

        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Checks the category passed in to make sure it accepts a new value to assign to the item from the list presented
        /// </summary>
        /// <param name="category">The ManagedMetadataCategoryDM object that represents the category the user wishes to add a new category value to </param>
        /// <returns>A bool that indicates whether the category passed in accepts new category values</returns>
        bool CategoryCanBeSearched(ManagedMetadataCategoryDM category)
        {
            // List categories should always be searchable
            if (category.Type == ManagedMetadataAcceptedCategoryValueTypesDM.Multi)
            {
                return true;
            }

            // Date time category should only be searchable if no values are already assigned to it, as it only allows one value per category
            return category.Type == ManagedMetadataAcceptedCategoryValueTypesDM.Single && category.Values.Count == 0;
        }

        /// <summary>
        /// Indicates whether a category value sent in is new (CategoryId is empty Guid) or exists already on the server
        /// </summary>
        /// <param name="categoryValue">The category value to check</param>
        /// <returns>A bool that indicates whether the values if new (or already exists)</returns>
        bool IsNewCategoryValue(ManagedMetadataCategoryValueDM categoryValue) => categoryValue.CategoryId == Guid.Empty;

        /// <summary>
        /// Returns a display string to show in the chip that displays the value, taking in account whether the component is in vertical or horizontal mode
        /// </summary>
        /// <param name="categoryValue">The ManagedMetadataCategoryValueDM object to display</param>
        /// <returns>A string that represents the chip display name for this category value</returns>
        string GetCategoryValueDisplayName(ManagedMetadataCategoryValueDM categoryValue) => 
            IsVertical ? categoryValue.Name : $"{categoryValue.CategoryName}: {categoryValue.Name}";

        /// <summary>
        /// Determines if the autocomplete needs to invoke SearchFunc to run a search based on current term OR display a pre-populated list of options (if the autocomplete component is in mobile view mode)
        /// </summary>
        void AttemptSearchInvocation()
        {
            if (_autoCompleteComponent is not null)
            {
                _autoCompleteComponent.AttemptSearchInvocation();
            }
        }

        /// <summary>
        /// Triggered when a user selects a metadata category value to add from the list of search results/suggested options
        /// </summary>
        /// <param name="selectedValue">The ManagedMetadataCategoryValueDM object that was selected from the list</param>
        async Task OnAddCategoryValueItemSelectedAsync(ManagedMetadataCategoryValueDM selectedValue)
        {
            _helperText = string.Empty;
            var isValid = true;

            if (IsNewCategoryValue(selectedValue))
            {
                // No pre-populated category to assign to and no search has been performed to select a category from, if only one category can be potentially assigned to just use that, otherwise throw an error
                if (CategoryId.HasValue && !string.IsNullOrEmpty(CategoryName))
                {
                    selectedValue.CategoryId = CategoryId.Value;
                    selectedValue.CategoryName = CategoryName;
                }
                else if (_categoryToSearch is not null)
                {
                    selectedValue.CategoryId = _categoryToSearch.Id;
                    selectedValue.CategoryName = _categoryToSearch.Name;
                }
                else if (_searchableCategories.Count() == 1)
                {
                    selectedValue.CategoryId = _searchableCategories.First().Id;
                    selectedValue.CategoryName = _searchableCategories.First().Name;
                }
                else
                {
                    _helperText = Strings.SelectACategoryForThisNewValue;
                    isValid = false;
                }
            }

            if (!isValid)
            {
                // Failure, value will get reverted to empty if needed, so notify to update ui
                _autoCompleteComponent!.OnItemSelectedFailed();
                return;
            }

            // Hide the popover, we are successful
            _showAddCategoryValuesPopover = false;

            // Reset category search dialog
            _categoryToSearch = null;

            // Need to re-render here, otherwise the error message stays in input when it shouldn't and the Add category dialog never shows again
            this.InvokeStateHasChanged();

            // Trigger callback passed in to handle updating the metadata category values for the item
            if (UpdateFunc is not null)
            {
                await UpdateFunc.Invoke(new UpdateMetadataCategoryValuesArgsDM()
                {
                    AffectedCategoryValue = selectedValue,
                    Adding = true
                });
            }
        }

        /// <summary>
        /// Triggered when a user cancels adding a category value via the autocomplete
        /// </summary>
        private void OnAddCategoryValueCancelled()
        {
            // Hide the popover
            _showAddCategoryValuesPopover = false;

            // Reset category search dialog
            _categoryToSearch = null;

            // Reset the validation error message
            _helperText = string.Empty;

            // Need to re-render here, otherwise the error message stays in input when it shouldn't and the Add category dialog never shows again
            this.InvokeStateHasChanged();
        }

        /// <summary>
        /// Triggered when the user clicks the add button to add a new category value
        /// </summary>
        private void OnAddCategoryValueButtonClicked()
        {
            _showAddCategoryValuesPopover = true;

            // Reset category search dialog
            _categoryToSearch = null;

            // Reset the validation error message
            _helperText = string.Empty;
        }

        /// <summary>
        /// Triggered when the user removes a category from the list of category values
        /// </summary>
        /// <param name="chip">The chip that triggered the action</param>
        private async Task RemoveCategoryValueAsync(MudChip<ManagedMetadataCategoryValueDM> chip)
        {
            var toRemove = chip.Value;
            if (toRemove is not null && UpdateFunc is not null)
            {
                // Trigger callback passed in to handle updating the metadata category values for the item
                await UpdateFunc.Invoke(new UpdateMetadataCategoryValuesArgsDM()
                {
                    AffectedCategoryValue = toRemove,
                    Adding = false
                });
            }
        }

        /// <summary>
        /// Triggered when the autocomplete component needs to search for new category values
        /// </summary>
        /// <param name="searchTerm">The search term used to search with</param>
        /// <param name="cancellationToken">A cancellationtoken that is triggered after a specified amount of time if the search hasn't completed yet or if another user action has superseded the action represented by this search query, so it can be cancelled</param>
        private async Task<IEnumerable<ManagedMetadataCategoryValueDM>> SearchForMetadataCategoryValuesAsync(string searchTerm, CancellationToken cancellationToken)
        {
            if (SearchFunc is not null)
            {
                if (CategoryId is not null && CategoryType is not null)
                {
                    // We want to only search for category values for the category in question, as we have this information already
                    return await SearchFunc.Invoke(new SearchMetadataCategoriesParameters(searchTerm, new List<string>(1) { CategoryId.ToString()! }), cancellationToken);
                }
                else
                {
                    // Need to search for category values for multiple categories, which ones depend on if one is pre-selected or not
                    var categoriesToSearch = _categoryToSearch is not null ? new List<ManagedMetadataCategoryDM>(1) { _categoryToSearch } : MetadataCategories;

                    // Filter by categories that can be searched from
                    categoriesToSearch = categoriesToSearch.Where(cat => CategoryCanBeSearched(cat)).ToList();

                    var searchResults = await SearchFunc.Invoke(new SearchMetadataCategoriesParameters(searchTerm, categoriesToSearch.Select(cat => cat.Id.ToString()).ToList()), cancellationToken);

                    // update search results
                    _currSearchResults = searchResults;
                    return searchResults;
                }
            }

            // Failure, return empty collection
            return Array.Empty<ManagedMetadataCategoryValueDM>();
        }
        
        /// <summary>
        /// Triggered as the user is typing to validate the current category value solution/selection
        /// </summary>
        /// <param name="categoryValue">The ManagedMetadataCategoryValueDM object to check that represents changes to the current category value in flight</param>
        /// <returns>A collection of strings that holds any potential validation error messages - will get pushed down to the helper text property in the autocomplete</returns>
        private IEnumerable<string> ValidateCategoryValue(ManagedMetadataCategoryValueDM categoryValue)
        {
            var errors = new List<string>();

            if (categoryValue is not null)
            {
                if (String.IsNullOrEmpty(categoryValue.Name.Trim()))
                {
                    errors.Add(Strings.CategoryValueCannotBeEmpty);
                }

                if (IsNewCategoryValue(categoryValue))
                {
                    if (_currSearchResults.Where(item => item.Name.Equals(categoryValue.Name, StringComparison.Ordinal)).Count() > 1)
                    {
                        // If a duplicate value is added, show an error (we can't always differentiate per category using the autocomplete)
                        errors.Add(Strings.MoreThanOneCategoryDetectedErrorMessage);
                    }
                }
            }

            return errors;
        }
    }
}
