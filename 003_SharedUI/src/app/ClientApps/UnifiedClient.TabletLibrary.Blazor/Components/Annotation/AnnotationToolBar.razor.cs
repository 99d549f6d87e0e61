/*
 * Renders a drawing-annotation toolbar inside a MudPopover by building the render tree in code, in
 * four rows: annotation type buttons, a thickness slider, colour swatches, and undo/redo/erase-all
 * actions. Every row reads its current state from the view model at render time and writes the
 * user's choice straight back to it. Picking a type or colour, or releasing the slider, invokes
 * OnClosed, while undo, redo and erase leave the toolbar open. Callbacks for CanUndo and Thickness
 * are registered in OnInitialized and removed in Dispose, so both calls must see the same
 * ViewModel instance.
 */
using System.Drawing;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Color = System.Drawing.Color;

namespace Selrodex.UnifiedClient.SharedUI.Components.Annotation
{
    /// <summary>
    /// The class lists IDisposable again, so IDisposable.Dispose maps to the Dispose declared here
    /// and not to the base one it hides.
    /// </summary>
    public class
        AnnotationToolBar : NowComponent, IDisposable
    {
        [Inject] private ISnackbar? snackBar { get; set; }

        #region Parameters

        /// <summary>
        /// Nullable although required: each handler checks it for null, and the accessors below
        /// fall back to fixed defaults while it is missing.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public ViewModels.IAnnotationsViewModel? ViewModel { get; set; }

        /// <summary>
        /// Drives both the popover's Open parameter and the inline display style computed in
        /// OnParametersSet.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public bool Open { get; set; }

        /// <summary>
        /// Raised after a type or colour is chosen or the slider is released; undo, redo and erase
        /// never raise it.
        /// </summary>
        [Parameter] public EventCallback OnClosed { get; set; }
        [Parameter] public Origin AnchorOrigin { get; set; } = Origin.TopCenter;
        [Parameter] public Origin TransformOrigin { get; set; } = Origin.BottomCenter;

        #endregion

        #region Static Information

        /// <summary>
        /// Prefix of every value _style takes; OnParametersSet appends the hide rule to it when the
        /// toolbar is closed.
        /// </summary>
        private const string Background = "background: var(--mud-palette-dark);";
        private const string UnselectedColor = "color: white;";

        /// <summary>
        /// The !important marks let these colours override the icon button's own styling, including
        /// its disabled styling.
        /// </summary>
        private const string EnabledColor = "color: white !important;";
        private const string DisabledColor = "color: dimgrey !important;";

        /// <summary>
        /// The erase button is outlined, so its border colour changes together with the text
        /// colour.
        /// </summary>
        private const string EraseEnabledColor = "color: white !important; border-color: white;";
        private const string EraseDisabledColor = "color: dimgrey !important; border-color: dimgrey;";

        /// <summary>
        /// Icon constants hold SVG markup passed as the Icon parameter; some wrap a full svg
        /// element with its own viewBox, others give only the inner elements.
        /// </summary>
        private const string FreehandIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4.59 6.89c.7-.71 1.4-1.35 1.71-1.22.5.2 0 1.03-.3 1.52-.25.42-2.86 3.89-2.86 6.31 0 1.28.48 2.34 1.34 2.98.75.56 1.74.73 2.64.46 1.07-.31 1.95-1.4 3.06-2.77 1.21-1.49 2.83-3.44 4.08-3.44 1.63 0 1.65 1.01 1.76 1.79-3.78.64-5.38 3.67-5.38 5.37 0 1.7 1.44 3.09 3.21 3.09 1.63 0 4.29-1.33 4.69-6.1H21v-2.5h-2.47c-.15-1.65-1.09-4.2-4.03-4.2-2.25 0-4.18 1.91-4.94 2.84-.58.73-2.06 2.48-2.29 2.72-.25.3-.68.84-1.11.84-.45 0-.72-.83-.36-1.92.35-1.09 1.4-2.86 1.85-3.520.78-1.14 1.3-1.92 1.3-3.28C8.95 3.69 7.31 3 6.44 3 5.12 3 3.970 4 3.72 4.25c-.36.36-.66.66-.88.93l1.75 1.71zm9.29 11.66c-.31 0-.74-.26-.74-.72 0-.6.73-2.2 2.87-2.76-.3 2.69-1.43 3.48-2.13 3.48z\"/>";

        private const string TextIcon =
            "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M2.5,4v3h5v12h3V7h5V4H2.5z M21.5,9h-9v3h3v7h3v-7h3V9z\"/></g></g></g>";

        private const string LineIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" height=\"24\" viewBox=\"0 -960 960 960\" width=\"24\"><path d=\"M212-212q-11-11-11-28t11-28l480-480q11-12 27.5-12t28.5 12q11 11 11 28t-11 28L268-212q-11 11-28 11t-28-11Z\"/></svg>";

        private const string RectangleIcon =
            "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M3,3v18h18V3H3z M19,19H5V5h14V19z\"/></g></g>";

        private const string CircleIcon =
            "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,2C6.47,2,2,6.47,2,12c0,5.53,4.47,10,10,10s10-4.47,10-10C22,6.47,17.53,2,12,2z M12,20c-4.42,0-8-3.58-8-8 c0-4.42,3.58-8,8-8s8,3.58,8,8C20,16.42,16.42,20,12,20z\"/></g>";

        private const string ArrowIcon =
            "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M9,5v2h6.59L4,18.59L5.41,20L17,8.41V15h2V5H9z\"/>";

        private const string ThicknessIcon =
            "<g><rect fill=\"none\" height=\"24\" width=\"24\" x=\"0\"/></g><g><g><g><path d=\"M3,17h18v-2H3V17z M3,20h18v-1H3V20z M3,13h18v-3H3V13z M3,4v4h18V4H3z\"/></g></g></g>";

        private const string UndoIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" height=\"24\" viewBox=\"0 -960 960 960\" width=\"24\"><path d=\"M320-200q-17 0-28.5-11.5T280-240q0-17 11.5-28.5T320-280h244q63 0 109.5-40T720-420q0-60-46.5-100T564-560H312l76 76q11 11 11 28t-11 28q-11 11-28 11t-28-11L188-572q-6-6-8.5-13t-2.5-15q0-8 2.5-15t8.5-13l144-144q11-11 28-11t28 11q11 11 11 28t-11 28l-76 76h252q97 0 166.5 63T800-420q0 94-69.5 157T564-200H320Z\"/></svg>";

        private const string RedoIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" height=\"24\" viewBox=\"0 -960 960 960\" width=\"24\"><path d=\"M648-560H396q-63 0-109.5 40T240-420q0 60 46.5 100T396-280h244q17 0 28.5 11.5T680-240q0 17-11.5 28.5T640-200H396q-97 0-166.5-63T160-420q0-94 69.5-157T396-640h252l-76-76q-11-11-11-28t11-28q11-11 28-11t28 11l144 144q6 6 8.5 13t2.5 15q0 8-2.5 15t-8.5 13L628-428q-11 11-28 11t-28-11q-11-11-11-28t11-28l76-76Z\"/></svg>";

        private const string EraseIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" height=\"24\" viewBox=\"0 -960 960 960\" width=\"24\"><path d=\"M690-240h190v80H610l80-80Zm-500 80-85-85q-23-23-23.5-57t22.5-58l440-456q23-24 56.5-24t56.5 23l199 199q23 23 23 57t-23 57L520-160H190Zm296-80 314-322-198-198-442 456 64 64h262Zm-6-240Z\"/></svg>";

        /// <summary>
        /// One icon button per entry, rendered in this order; Id is passed through BuildId and Type
        /// is what a click assigns to the view model.
        /// </summary>
        private static readonly (string Id, string Icon, AnnotationTypeDM Type)[] TypeButtons =
        {
            ("freehandButton", FreehandIcon, AnnotationTypeDM.Freehand),
            ("textButton", TextIcon, AnnotationTypeDM.Text),
            ("lineButton", LineIcon, AnnotationTypeDM.Line),
            ("rectangleButton", RectangleIcon, AnnotationTypeDM.Rectangle),
            ("circleButton", CircleIcon, AnnotationTypeDM.Circle),
            ("arrowButton", ArrowIcon, AnnotationTypeDM.Arrow)
        };

        /// <summary>
        /// One swatch per entry, in this order. Yellow here matches the fallback colour used while
        /// there is no view model.
        /// </summary>
        private static readonly (string Id, Color Color)[] ColorButtons =
        {
            ("redButton", Color.Red),
            ("fuchsiaButton", Color.Fuchsia),
            ("orangeButton", Color.DarkOrange),
            ("yellowButton", Color.Yellow),
            ("greenButton", Color.Lime),
            ("blueButton", Color.Blue),
            ("dodgerBlueButton", Color.DodgerBlue),
            ("silverButton", Color.Silver)
        };

        #endregion

        #region Local Accessors

        /// <summary>
        /// Fallback of 2 lies inside the slider's 1–10 range, so the slider always has a valid
        /// value.
        /// </summary>
        private int Thickness => ViewModel?.Thickness ?? 2;
        private Color Color => ViewModel?.Color ?? Color.Yellow;
        /// <summary>
        /// Comparing with true turns a null view model into false, which disables erase, undo and
        /// redo.
        /// </summary>
        private bool CanErase => ViewModel?.CanErase == true;
        private bool CanUndo => ViewModel?.CanUndo == true;
        private bool CanRedo => ViewModel?.CanRedo == true;

        /// <summary>
        /// Starts hidden, so nothing shows before OnParametersSet has run for the first time.
        /// </summary>
        private string _style = Background + "display: none !important;";
        /// <summary>
        /// ColorTranslator.ToHtml yields a colour name for named colours and #RRGGBB otherwise;
        /// with Color.Yellow this gives "color: Yellow;".
        /// </summary>
        private string SelectedColor => "color: " + ColorTranslator.ToHtml(Color) + ";";

        /// <summary>
        /// These styles are paired with the Disabled flags passed to the buttons, so the look and
        /// the enabled state both follow the same Can* value.
        /// </summary>
        private string UndoColor => CanUndo ? EnabledColor : DisabledColor;
        private string RedoColor => CanRedo ? EnabledColor : DisabledColor;
        private string EraseColor => CanErase ? EraseEnabledColor : EraseDisabledColor;

        #endregion

        #region Life-Cycle Management

        /// <summary>
        /// Runs once per component instance; if ViewModel is null at this point, no callbacks are
        /// registered even if it is set later.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("annotation", "toolbar");

            if (ViewModel != null)
            {
                // Only CanUndo and Thickness are registered; the other view-model values are read
                // only when a render happens for some other reason.
                ViewModel.RegisterPropertyChangedCallback(nameof(IAnnotationsViewModel.CanUndo),
                    InvokeStateHasChanged);
                ViewModel.RegisterPropertyChangedCallback(nameof(IAnnotationsViewModel.Thickness),
                    InvokeStateHasChanged);
            }
        }

        /// <summary>
        /// Recomputed on every parameter update, so toggling Open updates the style. For example,
        /// Open false gives "background: var(--mud-palette-dark);display: none !important;".
        /// </summary>
        protected override void OnParametersSet()
        {
            _style = Background + (Open ? string.Empty : "display: none !important;");
        }

        /// <summary>
        /// Removes exactly the property names and method group registered in OnInitialized before
        /// handing off to the base disposal.
        /// </summary>
        public new void Dispose()
        {
            if (ViewModel != null)
            {
                ViewModel.RemovePropertyChangedCallback(nameof(IAnnotationsViewModel.CanUndo),
                    InvokeStateHasChanged);

                ViewModel.RemovePropertyChangedCallback(nameof(IAnnotationsViewModel.Thickness),
                    InvokeStateHasChanged);
            }

            base.Dispose();
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Each helper runs inside its own region (10–13), which gives it a separate
        /// sequence-number space. That is why every helper can restart numbering at 0 without
        /// clashing with its siblings.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPopover>(0);
            builder.AddComponentParameter(1, "Open", Open);
            builder.AddComponentParameter(2, "AnchorOrigin", AnchorOrigin);
            builder.AddComponentParameter(3, "TransformOrigin", TransformOrigin);
            builder.AddComponentParameter(4, "Elevation", 0);
            // The fragment reads _style when it renders, so the value set by the latest
            // OnParametersSet is used.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(popover =>
            {
                popover.OpenComponent<MudStack>(6);
                popover.AddComponentParameter(7, "Spacing", 0);
                popover.AddComponentParameter(8, "Style", _style);
                popover.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenRegion(10);
                    RenderTypesBar(content);
                    content.CloseRegion();

                    content.OpenRegion(11);
                    RenderThicknessBar(content);
                    content.CloseRegion();

                    content.OpenRegion(12);
                    RenderColorsBar(content);
                    content.CloseRegion();

                    content.OpenRegion(13);
                    RenderActionsBar(content);
                    content.CloseRegion();
                }));
                popover.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Buttons in the loop reuse sequence numbers 6–10 on each pass, so the renderer matches
        /// them by position; reordering TypeButtons changes which element each button reuses.
        /// </summary>
        private void RenderTypesBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "id", BuildId("annotationTypesBar"));
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Spacing", 0);
            builder.AddComponentParameter(4, "Justify", (Justify?)Justify.SpaceEvenly);
            // The foreach variable is fresh on each pass, so each OnClick closure keeps its own
            // button and calls OnTypeSelected with that button's type.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
            {
                foreach (var button in TypeButtons)
                {
                    row.OpenComponent<MudIconButton>(6);
                    row.AddComponentParameter(7, "id", BuildId(button.Id));
                    row.AddComponentParameter(8, "Icon", button.Icon);
                    row.AddComponentParameter(9, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTypeSelected(button.Type)));
                    row.AddComponentParameter(10, "Style", TypeButtonStyle(button.Type));
                    row.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The slider writes to the view model on each value change but closes the toolbar only on
        /// pointer release, so a drag does not close it midway.
        /// </summary>
        private void RenderThicknessBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudTooltip>(4);
                row.AddComponentParameter(5, "Placement", Placement.Bottom);
                row.AddComponentParameter(6, "Arrow", true);
                row.AddComponentParameter(7, "Text", Strings.LineThickness);
                row.AddComponentParameter(8, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIcon>(9);
                    tooltip.AddComponentParameter(10, "Icon", ThicknessIcon);
                    tooltip.AddComponentParameter(11, "Color", MudBlazor.Color.Primary);
                    tooltip.AddComponentParameter(12, "Class", "ml-3");
                    tooltip.CloseComponent();
                }));
                row.CloseComponent();

                // Value is re-read from Thickness on each render; the Thickness callback
                // registered in OnInitialized keeps the slider in line with changes made
                // elsewhere.
                row.OpenComponent<MudSlider<int>>(13);
                row.AddComponentParameter(14, "id", BuildId("annotationThicknessSlider"));
                row.AddComponentParameter(15, "Class", "pr-3");
                row.AddComponentParameter(16, "Min", 1);
                row.AddComponentParameter(17, "Max", 10);
                row.AddComponentParameter(18, "Step", 1);
                row.AddComponentParameter(19, "Value", Thickness);
                row.AddComponentParameter(20, "Variant", Variant.Filled);
                row.AddComponentParameter(21, "Color", MudBlazor.Color.Primary);
                row.AddComponentParameter(22, "Size", MudBlazor.Size.Medium);
                // Closing is tied to pointer release rather than to ValueChanged; a value step
                // reaches the view model without closing the toolbar.
                row.AddComponentParameter(23, "onpointerup",
                    EventCallback.Factory.Create<PointerEventArgs>(this, OnThicknessMouseUp));
                row.AddComponentParameter(24, "ValueChanged",
                    EventCallback.Factory.Create<int>(this, OnThicknessValueChanged));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Every swatch gets the same OnColorSelected callback and reports its own colour, while
        /// IsSelected marks the one that equals the view model's colour.
        /// </summary>
        private void RenderColorsBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "id", BuildId("annotationColorsBar"));
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Class", "mx-2 mt-1");
            builder.AddComponentParameter(4, "Justify", (Justify?)Justify.SpaceEvenly);
            builder.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(6, "Spacing", 0);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(row =>
            {
                foreach (var button in ColorButtons)
                {
                    row.OpenComponent<AnnotationColorButton>(8);
                    row.AddComponentParameter(9, "Id", BuildId(button.Id));
                    row.AddComponentParameter(10, "Color", button.Color);
                    // System.Drawing.Color equality also compares whether a colour is a known
                    // named one, so an ARGB-built colour with the same channels does not mark its
                    // swatch as selected.
                    row.AddComponentParameter(11, "IsSelected", IsColorSelected(button.Color));
                    row.AddComponentParameter(12, "OnColorSelected",
                        EventCallback.Factory.Create<Color>(this, OnColorSelected));
                    row.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Undo and redo are wrapped in regions because RenderHistoryButton numbers from 0. The
        /// spacer pushes the erase button to the far end of the row.
        /// </summary>
        private void RenderActionsBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "Spacing", 0);
            builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenRegion(5);
                RenderHistoryButton(row, Strings.Undo, "annotationUndoButton", UndoIcon,
                    OnUndoClickedAsync, UndoColor, !CanUndo);
                row.CloseRegion();

                row.OpenRegion(6);
                RenderHistoryButton(row, Strings.Redo, "annotationRedoButton", RedoIcon,
                    OnRedoClickedAsync, RedoColor, !CanRedo);
                row.CloseRegion();

                row.OpenComponent<MudSpacer>(7);
                row.CloseComponent();

                // Disabled and Style both come from CanErase, so when erase is unavailable the
                // button is both greyed out and inert.
                row.OpenComponent<MudButton>(8);
                row.AddComponentParameter(9, "id", BuildId("annotationEraseButton"));
                row.AddComponentParameter(10, "StartIcon", EraseIcon);
                row.AddComponentParameter(11, "Class", "mr-4");
                row.AddComponentParameter(12, "Style", EraseColor);
                row.AddComponentParameter(13, "Variant", Variant.Outlined);
                row.AddComponentParameter(14, "Disabled", !CanErase);
                row.AddComponentParameter(15, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnEraseClickedAsync));
                row.AddComponentParameter(16, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(17);
                    button.AddComponentParameter(18, "Typo", Typo.body2);
                    button.AddComponentParameter(19, "Style", "margin-top: 2px;");
                    button.AddComponentParameter(20, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(21, Strings.EraseAll);
                    }));
                    button.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared by undo and redo: a tooltip at the start side wraps an icon button whose click,
        /// style and disabled state are supplied by the caller.
        /// </summary>
        private void RenderHistoryButton(RenderTreeBuilder builder, string text, string id, string icon,
            Func<Task> onClick, string style, bool disabled)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Placement", Placement.Start);
            builder.AddComponentParameter(2, "Arrow", true);
            builder.AddComponentParameter(3, "Text", text);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(5);
                tooltip.AddComponentParameter(6, "id", BuildId(id));
                tooltip.AddComponentParameter(7, "Icon", icon);
                tooltip.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                tooltip.AddComponentParameter(9, "Style", style);
                tooltip.AddComponentParameter(10, "Disabled", disabled);
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// With no view model, ViewModel?.Type is null, which equals no type, so every type button
        /// gets the unselected style.
        /// </summary>
        private string TypeButtonStyle(AnnotationTypeDM type) =>
            ViewModel?.Type != type ? UnselectedColor : SelectedColor;

        /// <summary>
        /// Returns false without a view model, so no swatch is marked as selected.
        /// </summary>
        private bool IsColorSelected(Color color) => ViewModel != null && color == ViewModel.Color;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Leaves the toolbar open after removing annotations, unlike type and colour selection.
        /// </summary>
        private async Task OnEraseClickedAsync()
        {
            if (ViewModel != null)
            {
                await ViewModel.RemoveAllAnnotationsAsync(true);
            }
        }

        /// <summary>
        /// Does nothing without a view model; the button is already disabled in that case because
        /// CanUndo is then false.
        /// </summary>
        private async Task OnUndoClickedAsync()
        {
            if (ViewModel != null)
            {
                await ViewModel.UndoAsync();
            }
        }

        private async Task OnRedoClickedAsync()
        {
            if (ViewModel != null)
            {
                await ViewModel.RedoAsync();
            }
        }

        /// <summary>
        /// The type is assigned before OnClosed is raised, so the parent sees the new type when it
        /// handles the close. Without a view model the toolbar stays open.
        /// </summary>
        private async Task OnTypeSelected(AnnotationTypeDM type)
        {
            if (ViewModel != null)
            {
                ViewModel.Type = type;
                await OnClosed.InvokeAsync();
            }
        }

        /// <summary>
        /// Same order as type selection: store the colour, then raise OnClosed; nothing happens
        /// without a view model.
        /// </summary>
        private async Task OnColorSelected(Color color)
        {
            if (ViewModel != null)
            {
                ViewModel.Color = color;
                await OnClosed.InvokeAsync();
            }
        }

        /// <summary>
        /// Called for each slider step, so the view model receives every intermediate thickness
        /// during a drag.
        /// </summary>
        private void OnThicknessValueChanged(int thickness)
        {
            if (ViewModel != null)
            {
                ViewModel.Thickness = thickness;
            }
        }

        /// <summary>
        /// Raises OnClosed even without a view model, unlike the type and colour handlers.
        /// </summary>
        private async Task OnThicknessMouseUp()
        {
            await OnClosed.InvokeAsync();
        }


        #endregion
    }
}
