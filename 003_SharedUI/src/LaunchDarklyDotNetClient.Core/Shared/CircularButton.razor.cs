/*
 * Renders a small MudFab inside a div and a MudTooltip. The button's colour, style, icon and
 * wrapper class are derived on each render from Type, IsActive, IsHidden and the caller's Class
 * and Style. Clicks are forwarded to the OnClick parameter. When IsActivityAware is set, hovering
 * the button suspends the injected activity monitor and leaving it resumes the monitor.
 * _isSuspended records that state so Dispose can resume a monitor that was left suspended when the
 * component is removed while hovered.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.SharedUI.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class CircularButton : NowComponent, IDisposable
    {
        [Parameter, EditorRequired] public string Id { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string Icon { get; set; } = string.Empty;
        [Parameter] public string ActiveIcon { get; set; } = string.Empty;
        [Parameter] public string Class { get; set; } = string.Empty;
        [Parameter] public string Style { get; set; } = string.Empty;
        [Parameter] public bool DropShadow { get; set; } = true;
        [Parameter] public bool IsActive { get; set; }
        [Parameter] public bool IsDisabled { get; set; }
        [Parameter] public CircularButtonType Type { get; set; }
        [Parameter] public bool IsHidden { get; set; }
        [Parameter] public string Tooltip { get; set; } = string.Empty;
        [Parameter] public Placement TooltipPlacement { get; set; } = Placement.Top;
        [Parameter] public bool IsActivityAware { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        /// <summary>
        /// Filled in by Blazor injection; null! only silences the nullable warning until then.
        /// </summary>
        [Inject] IActivityMonitor activityMonitor { get; set; } = null!;
        /// <summary>
        /// True between a mouse-over and the matching mouse-out, and only set when IsActivityAware
        /// is true; Dispose reads it.
        /// </summary>
        private bool _isSuspended;
        private string _colorStyle => Styles.StyleCircularButton(Type, IsActive);
        private string _hiddenStyle => IsHidden ? "display: none;" : string.Empty;
        /// <summary>
        /// The caller's Style goes last, after the computed rules. For example, IsHidden true with
        /// Style "margin: 4px" yields the colour style, then "display: none;", then "margin: 4px".
        /// </summary>
        private string _buttonStyle => $"{_colorStyle}{_hiddenStyle}{Style}";
        private Color _buttonColor => Styles.ColorCircularButton(Type, IsActive);
        /// <summary>
        /// Prefixed with a space; a null or empty Class gives an empty string.
        /// </summary>
        private string _buttonClass => !string.IsNullOrEmpty(Class) ? $" {Class}" : string.Empty;
        private string _divClass => GetDivClass();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", Tooltip);
            builder.AddComponentParameter(2, "Placement", TooltipPlacement);
            builder.AddComponentParameter(3, "Arrow", true);
            // The tooltip is disabled when it has no text, so an empty bubble never appears.
            builder.AddComponentParameter(4, "Disabled", string.IsNullOrEmpty(Tooltip));
            builder.AddComponentParameter(5, "ChildContent", new RenderFragment(content =>
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", _divClass);

                content.OpenComponent<MudFab>(8);
                content.AddComponentParameter(9, "id", Id);
                // ActiveIcon replaces Icon only when the button is active and ActiveIcon is
                // non-empty. In every other case Icon is shown, whatever IsActive is.
                content.AddComponentParameter(10, "StartIcon", IsActive && !string.IsNullOrEmpty(ActiveIcon) ? ActiveIcon : Icon);
                content.AddComponentParameter(11, "Size", Size.Small);
                content.AddComponentParameter(12, "DropShadow", DropShadow);
                content.AddComponentParameter(13, "Class", _buttonClass);
                content.AddComponentParameter(14, "Color", _buttonColor);
                content.AddComponentParameter(15, "Style", _buttonStyle);
                content.AddComponentParameter(16, "Disabled", IsDisabled);
                // Raises the parent's OnClick through a callback bound to this component. The
                // MouseEventArgs are not passed on; InvokeAsync runs with the default argument.
                content.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));
                // Both hover handlers return without doing anything unless IsActivityAware is
                // true.
                content.AddComponentParameter(18, "onmouseover", new Action(Suspend));
                content.AddComponentParameter(19, "onmouseout", new Action(Resume));
                content.CloseComponent();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", new[]
             {
                "circularButton",
            });
        }

        public new void Dispose()
        {
            // Balances a Suspend whose mouse-out never arrived, for example when the button is
            // removed while the pointer is over it.
            if (_isSuspended)
            {
                activityMonitor.Resume();
            }
            base.Dispose();
        }

        private string GetDivClass()
        {
            // Any Type value not listed here falls back to the plain toolbar-button class.
            return Type switch
            {
                CircularButtonType.Overlay => "toolbar-button-overlay",
                CircularButtonType.OverlayRecord => "toolbar-button-overlay-red",
                CircularButtonType.ToolbarGreen => "toolbar-button-success",
                CircularButtonType.ToolbarRed => "toolbar-button-error",
                CircularButtonType.ToolbarRecord => "toolbar-button-error-inverse",
                _ => "toolbar-button",
            };
        }

        private void Suspend()
        {
            if (IsActivityAware)
            {
                _isSuspended = true;
                activityMonitor.Suspend();
            }
        }

        private void Resume()
        {
            if (IsActivityAware)
            {
                // The flag is cleared before resuming, so a later Dispose does not call Resume a
                // second time.
                _isSuspended = false;
                activityMonitor.Resume();
            }
        }
    }
}
