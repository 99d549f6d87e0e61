/*
 * Builds a Blazor autocomplete from a MudTextField and a MudPopover of result rows, written as a
 * hand-built render tree. Each keystroke updates Text and restarts a 100 ms one-shot timer; when
 * it fires, SearchFunc runs on the renderer's dispatcher with a fresh cancellation token, and its
 * results replace _items and clear the highlight. The popover is open exactly while _items is
 * non-empty, so emptying the array is how the list gets closed. Arrow keys move a highlight index
 * and copy the highlighted item into the value and text. Enter or a click raises OnItemSelected
 * and then clears the field, unless the parent called OnItemSelectedFailed during that callback.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using static Selrodex.UnifiedClient.Resources.Strings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class NOWAutocomplete<TItem> : NowComponent, IDisposable
    {
        /// <summary>
        /// Scrolls the highlighted row into view after arrow-key navigation, using the row ids from
        /// BuildListItemId.
        /// </summary>
        [Inject]
        private IScrollManager scrollManager { get; set; }

        #region View Model Values

        /// <summary>
        /// -1 means no row is highlighted and the field holds what the user typed; 0 and up index
        /// into _items.
        /// </summary>
        private int _selectedListItemIndex = -1;
        private TItem _value;
        /// <summary>
        /// Holds the value from before arrow navigation began, so moving back up to -1 restores it.
        /// </summary>
        private TItem _oldValue;

        private TItem[] _items = Array.Empty<TItem>();

        private string _text = string.Empty;
        /// <summary>
        /// One-shot timer that is replaced on every keystroke, so only the last keystroke within
        /// 100 ms starts a search.
        /// </summary>
        private Timer _debounceTimer;
        /// <summary>
        /// Belongs to the running search; it is cancelled when a newer search starts or the
        /// component is disposed.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Selects which converter GetItemString applies to an item.
        /// </summary>
        private enum ToStringType
        {
            Primary,

            Secondary
        }

        #endregion

        #region MudAutocomplete (imported) values

        MudTextField<TItem> _inputRef;
        private bool _suggestionsOpen => _items.Length > 0;
        /// <summary>
        /// The setter turns null into an empty string, so SearchFunc is never passed null text from
        /// here.
        /// </summary>
        private string Text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        #endregion

        #region Parameters

        [Parameter]
        [EditorRequired]
        public string Id { get; set; }

        /// <summary>
        /// Receives the current text and a cancellation token; while it is null, no search ever
        /// runs.
        /// </summary>
        [Parameter]
        public Func<string, CancellationToken, Task<IEnumerable<TItem>>> SearchFunc { get; set; }

        [Parameter]
        public EventCallback<TItem> OnItemSelected { get; set; }

        [Parameter]
        public EventCallback OnCancelled { get; set; }

        [Parameter]
        public Func<TItem, string> ToStringFunc { get; set; }

        [Parameter]
        public Func<TItem, string> ToStringFuncWithSecondaryText { get; set; }

        /// <summary>
        /// Written at initialization to the static DefaultConverter&lt;TItem&gt;.GlobalSetFunc, so
        /// the most recently initialized instance sets it for that item type.
        /// </summary>
        [Parameter]
        public Func<string, TItem> FromStringFunc { get; set; }

        [Parameter]
        public object Validation { get; set; }

        [Parameter]
        public string PopoverClass { get; set; } = string.Empty;

        [Parameter]
        public string HelperText { get; set; } = string.Empty;

        /// <summary>
        /// Gates AttemptSearchInvocation; typing and startup searches ignore it.
        /// </summary>
        [Parameter]
        public bool CanTriggerSearchViaParent { get; set; }

        /// <summary>
        /// A caption line appears only when this is true and ToStringFuncWithSecondaryText is set.
        /// </summary>
        [Parameter]
        public bool ShouldShowSecondaryText { get; set; }

        #endregion

        /// <summary>
        /// Rows inside the loop all reuse sequence numbers 28 to 42, so SetKey(item) is what lets
        /// the diff match rows to items; Blazor rejects duplicate sibling keys, so one result list
        /// cannot contain the same item twice.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudInputControl>(1);
            builder.AddAttribute(2, "InputContent", (RenderFragment)(inputBuilder =>
            {
                inputBuilder.OpenComponent<MudTextField<TItem>>(3);
                inputBuilder.AddAttribute(4, "InputType", InputType.Text);
                inputBuilder.AddAttribute(5, "Variant", Variant.Outlined);
                inputBuilder.AddAttribute(6, "FullWidth", true);
                inputBuilder.AddAttribute(7, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
                inputBuilder.AddAttribute(8, "Immediate", true);
                inputBuilder.AddAttribute(9, "Validation", Validation);
                inputBuilder.AddAttribute(10, "HelperText", HelperText);
                inputBuilder.AddAttribute(11, "Text", Text);
                // Typing stores the text and restarts the debounce, which also drops any
                // highlighted row.
                inputBuilder.AddAttribute(12, "TextChanged", EventCallback.Factory.Create<string>(this, newText =>
                {
                    Text = newText;
                    OnInputChanged();
                }));
                inputBuilder.AddAttribute(13, "Value", _value);
                // Stores the value only; the value stored here is the one Enter sends through
                // FireItemSelected.
                inputBuilder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<TItem>(this, newValue =>
                {
                    _value = newValue;
                }));
                // OnKeyDownAsync and the search path both use this reference for HasErrors and
                // Validate.
                inputBuilder.AddComponentReferenceCapture(15, component => _inputRef = (MudTextField<TItem>)component);
                inputBuilder.CloseComponent();

                inputBuilder.OpenComponent<MudPopover>(17);
                inputBuilder.AddAttribute(18, "Open", _suggestionsOpen);
                inputBuilder.AddAttribute(19, "MaxHeight", 300);
                inputBuilder.AddAttribute(20, "AnchorOrigin", Origin.BottomCenter);
                inputBuilder.AddAttribute(21, "TransformOrigin", Origin.TopCenter);
                inputBuilder.AddAttribute(22, "Class", PopoverClass);
                inputBuilder.AddAttribute(23, "RelativeWidth", true);
                inputBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(popoverBuilder =>
                {
                    if (_items == null || _items.Length == 0)
                    {
                        return;
                    }

                    popoverBuilder.OpenComponent<MudList<string>>(25);
                    popoverBuilder.AddAttribute(26, "Dense", true);
                    popoverBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(listBuilder =>
                    {
                        for (int index = 0; index < _items.Length; index++)
                        {
                            TItem item = _items[index];
                            bool isSelected = index == _selectedListItemIndex;
                            // The for-loop variable is shared by every iteration, so each click
                            // handler captures its own copy to keep the right index.
                            int captureIndex = index;

                            listBuilder.OpenComponent<MudListItem<TItem>>(28);
                            listBuilder.AddAttribute(29, "id", BuildListItemId(captureIndex));
                            listBuilder.AddAttribute(30, "Value", item);
                            listBuilder.AddAttribute(31, "OnClickPreventDefault", true);
                            listBuilder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async args =>
                            {
                                await OnListItemClick(captureIndex);
                            }));
                            listBuilder.AddAttribute(33, "Class", GetListItemClassname(isSelected));
                            listBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.OpenComponent<MudText>(35);
                                itemBuilder.AddAttribute(36, "Typo", Typo.body1);
                                itemBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(textBuilder =>
                                {
                                    textBuilder.AddContent(38, GetItemString(item, ToStringType.Primary));
                                }));
                                itemBuilder.CloseComponent();

                                // Computes the caption before emitting it and skips the caption
                                // component when the text is empty.
                                if (ShouldShowSecondaryText && ToStringFuncWithSecondaryText != null)
                                {
                                    string secondaryText = GetItemString(item, ToStringType.Secondary);
                                    if (!string.IsNullOrEmpty(secondaryText))
                                    {
                                        itemBuilder.OpenComponent<MudText>(39);
                                        itemBuilder.AddAttribute(40, "Typo", Typo.caption);
                                        itemBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(textBuilder =>
                                        {
                                            textBuilder.AddContent(42, secondaryText);
                                        }));
                                        itemBuilder.CloseComponent();
                                    }
                                }
                            }));
                            listBuilder.SetKey(item);
                            listBuilder.CloseComponent();
                        }
                    }));
                    popoverBuilder.CloseComponent();
                }));
                inputBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private string GetListItemClassname(bool isSelected)
        {
            return isSelected ? "mud-selected-item mud-primary-text mud-primary-hover" : "";
        }

        /// <summary>
        /// Lets a parent holding a component reference rerun the search on the current Text after
        /// the usual 100 ms delay.
        /// </summary>
        public void AttemptSearchInvocation()
        {
            if (!CanTriggerSearchViaParent)
            {
                return;
            }

            StartDebounceTimer();
        }

        /// <summary>
        /// Intended to be called from inside the OnItemSelected handler; FireItemSelected reads the
        /// flag once that handler returns and then keeps the text, value and results.
        /// </summary>
        public void OnItemSelectedFailed()
        {
            _onItemSelectedFailed = true;
        }

        protected override void OnInitialized()
        {
            InitializeTracking(Id);

            if (FromStringFunc != null)
            {
                DefaultConverter<TItem>.GlobalSetFunc = FromStringFunc;
            }
        }

        /// <summary>
        /// Runs one search right away with the empty starting text, so suggestions can appear
        /// before any typing.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            await OnDebounceTimerElapsed();
        }

        #region Managing Dispose object classes

        /// <summary>
        /// Stops the timer before cancelling the search, so no new search starts during teardown,
        /// then hands off to the base cleanup.
        /// </summary>
        private void Dispose()
        {
            StopDebounceTimer();
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = null;
            base.Dispose();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        #endregion

        /// <summary>
        /// Enter fires only when the field has no validation errors and a value is set. Escape
        /// works in two stages: the first press closes open suggestions, and a later press raises
        /// OnCancelled.
        /// </summary>
        private async Task OnKeyDownAsync(KeyboardEventArgs args)
        {
            if (args.Key == "ArrowDown")
            {
                await MoveSelectionAsync(1);
            }
            else if (args.Key == "ArrowUp")
            {
                await MoveSelectionAsync(-1);
            }
            else if (!_inputRef.HasErrors && _value != null && (args.Code == "Enter" || args.Code == "NumpadEnter" || args.Key == "Enter"))
            {
                await FireItemSelected(_value);
            }
            else if (args.Key == "Escape")
            {
                if (_suggestionsOpen)
                {
                    _items = Array.Empty<TItem>();
                    _selectedListItemIndex = -1;
                    InvokeStateHasChanged();
                }
                else if (OnCancelled.HasDelegate)
                {
                    await OnCancelled.InvokeAsync();
                }
            }
        }

        // This signals that this has failed and will later request the selction for which it failed again.
        private bool _onItemSelectedFailed = false;

        /// <summary>
        /// If exactly one result's primary text equals the typed text (ordinal, case-sensitive),
        /// that item is sent instead of the given value. For example, with results "Oslo" and
        /// "Osaka" and text "Oslo", Oslo is sent; when zero or several results match, selectedValue
        /// is passed unchanged.
        /// </summary>
        private async Task FireItemSelected(TItem selectedValue)
        {
            TItem selectedItem = selectedValue;
            if (_items.Length > 0)
            {
                IEnumerable<TItem> itemsList = _items.Where(item => GetItemString(item, ToStringType.Primary)
                    .Equals(_text, StringComparison.Ordinal));

                if (itemsList.Count() == 1)
                {
                    selectedItem = itemsList.First();
                }
            }

            if (OnItemSelected.HasDelegate)
            {
                try
                {
                    await OnItemSelected.InvokeAsync(selectedItem);
                }
                catch (Exception ex)
                {
                    // Exceptions from the handler are written to the console and swallowed, and
                    // the field is then reset as if selection had succeeded.
                    Console.WriteLine("NOWAutocomplete.FireItemSelected: " + ex.Message);
                }
            }

            // Reset here so that the next selection attempt starts without the failure flag.
            if (_onItemSelectedFailed)
            {
                _onItemSelectedFailed = false;
                return;
            }

            _onItemSelectedFailed = false;

            // Clearing _items also closes the popover through _suggestionsOpen.
            Text = string.Empty;
            _value = default;
            _items = Array.Empty<TItem>();
            _selectedListItemIndex = -1;
            InvokeStateHasChanged();
        }

        private void OnInputChanged()
        {
            _selectedListItemIndex = -1;

            StartDebounceTimer();
        }

        private async Task OnListItemClick(int index)
        {
            await FireItemSelected(_items[index]);
        }

        /// <summary>
        /// The new index is clamped to the range -1 to Length - 1 and the method returns when it is
        /// unchanged. With 3 results and row 2 highlighted, ArrowDown gives 3, which clamps to 2,
        /// so nothing happens; with no results, -1 + 1 = 0 clamps to -1, so the arrow keys do
        /// nothing.
        /// </summary>
        private async Task MoveSelectionAsync(int direction)
        {
            int index = _selectedListItemIndex + direction;
            if (index < 0)
            {
                index = -1;
            }
            else if (index > _items.Length - 1)
            {
                index = _items.Length - 1;
            }
            if (index == _selectedListItemIndex)
            {
                return;
            }

            // When navigating to the -1 element the user is returning
            //   to the state they typed in their search which isn't stored
            //   in an element.
            if (_selectedListItemIndex == -1)
            {
                // Saves the value only when leaving the typed state, so moving between rows does
                // not overwrite it.
                _oldValue = _value;
            }

            _selectedListItemIndex = index;
            _value = _selectedListItemIndex >= 0 ?
                _items[_selectedListItemIndex] :
                _oldValue;
            // Setting Text directly does not raise TextChanged, so navigating rows never starts a
            // new search.
            Text = GetItemString(_value, ToStringType.Primary);

            // Uses the same id scheme the render loop gives each row.
            await scrollManager.ScrollToListItemAsync(BuildListItemId(index));
            InvokeStateHasChanged();

            await _inputRef.Validate();
        }

        private void StartDebounceTimer()
        {
            StopDebounceTimer();
            // Timeout.Infinite makes the timer fire once. Its callback runs on a thread-pool
            // thread, so InvokeAsync moves the search onto the renderer's dispatcher.
            _debounceTimer = new Timer(
                state => InvokeAsync(OnDebounceTimerElapsed),
                null, 100, Timeout.Infinite);
        }

        private void StopDebounceTimer()
        {
            _debounceTimer?.Dispose();
            _debounceTimer = null;
        }

        private async Task OnDebounceTimerElapsed()
        {
            if (SearchFunc != null)
            {
                // Cancels the older search's token, so that search can end with
                // OperationCanceledException and its results are not applied.
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    var items = await SearchFunc(Text, cancellationTokenSource.Token);
                    // If SearchFunc yields null, ToArray throws and the catch below clears the
                    // list.
                    _items = items.ToArray();
                    _selectedListItemIndex = -1;
                    InvokeStateHasChanged();
                    await _inputRef.Validate();
                }
                catch (OperationCanceledException)
                {
                    // A newer search has replaced this one.
                }
                catch (Exception)
                {
                    // Any other failure empties the results, which also closes the popover.
                    _items = Array.Empty<TItem>();
                    _selectedListItemIndex = -1;
                    InvokeStateHasChanged();
                }
            }
        }

        // Taking the item/value/object
        // and turning it into a string.
        private string GetItemString(TItem item, ToStringType toStringType)
        {
            // String items are converted directly and never have secondary text, whatever
            // converters are set.
            if (typeof(TItem) == typeof(string))
            {
                if (toStringType == ToStringType.Secondary)
                {
                    return string.Empty;
                }

                return item == null ? Unknown : (string)Convert.ChangeType(item, typeof(string));
            }

            if (toStringType == ToStringType.Primary && ToStringFunc != null)
            {
                return item == null ? Unknown : ToStringFunc(item);
            }

            // The secondary converter is used only when ShouldShowSecondaryText is on and a
            // secondary function is supplied.
            if (ShouldShowSecondaryText && toStringType == ToStringType.Secondary && ToStringFuncWithSecondaryText != null)
            {
                return item == null ? Unknown : ToStringFuncWithSecondaryText(item);
            }

            // Falls back to the item's own ToString, or Unknown for null; a Secondary request with
            // no secondary converter also lands here.
            return item?.ToString() ?? Unknown;
        }

        /// <summary>
        /// Prefixing with Id keeps row ids distinct between instances; for example, Id "city" and
        /// index 2 give "city_autocomplete_item_2".
        /// </summary>
        string BuildListItemId(int index)
            => $"{Id}_autocomplete_item_{index}";
    }
}
