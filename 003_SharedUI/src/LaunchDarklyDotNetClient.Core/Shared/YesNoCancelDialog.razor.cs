/*
 * Dialog body for a three-choice question, shown through MudBlazor's dialog service. The static
 * ShowAsync fills the dialog parameters, using localized defaults for empty button texts, and
 * shows the dialog with backdrop-click closing turned off. It then turns the outcome into a
 * nullable bool: true for Yes, false for No, and null for Cancel or any canceled result. The
 * button handlers close the cascaded dialog instance with the matching value or cancel it. A blank
 * CancelText hides the Cancel button through its style.
 */
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.SharedUI.Components;
using MudBlazor;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class YesNoCancelDialog : NowComponent
    {
        /// <summary>
        /// Cascaded by the dialog host. It is null when the component is rendered outside a dialog,
        /// and then the button handlers do nothing.
        /// </summary>
        [CascadingParameter] private MudDialogInstance? MudDialog { get; set; }
        [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string Text { get; set; } = string.Empty;
        [Parameter] public string YesText { get; set; } = Strings.Yes;
        [Parameter] public Color YesColor { get; set; } = Color.Primary;
        [Parameter] public string NoText { get; set; } = Strings.No;
        /// <summary>
        /// Empty by default, so direct use hides Cancel. ShowAsync replaces an empty value with
        /// Strings.Cancel, so dialogs opened through it always show Cancel.
        /// </summary>
        [Parameter] public string CancelText { get; set; } = string.Empty;
        /// <summary>
        /// Whitespace-only text also hides the button.
        /// </summary>
        private string _cancelStyle => string.IsNullOrWhiteSpace(CancelText) ? "display: none;" : string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "id", "YesNoCancel");
            builder.AddComponentParameter(2, "DialogContent", new RenderFragment(content =>
            {
                content.OpenComponent<MudText>(3);
                content.AddComponentParameter(4, "id", "YesNoCancelText");
                content.AddComponentParameter(5, "Class", "mb-5");
                // Keeps line breaks in Text visible in the message.
                content.AddComponentParameter(6, "Style", "white-space-collapse: preserve-breaks;");
                content.AddComponentParameter(7, "ChildContent", new RenderFragment(text => text.AddContent(8, Text)));
                content.CloseComponent();
            }));
            builder.AddComponentParameter(9, "DialogActions", new RenderFragment(actions =>
            {
                // Buttons are laid out as Cancel, then No, then Yes; only Yes is filled and uses
                // YesColor.
                actions.OpenComponent<MudButton>(10);
                actions.AddComponentParameter(11, "id", "YesNoCancelCancelBtn");
                actions.AddComponentParameter(12, "Variant", Variant.Outlined);
                actions.AddComponentParameter(13, "Color", Color.Primary);
                actions.AddComponentParameter(14, "Style", _cancelStyle);
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClicked));
                actions.AddComponentParameter(16, "ChildContent", new RenderFragment(text => text.AddContent(17, CancelText)));
                actions.CloseComponent();
                actions.AddMarkupContent(18, "\r\n        ");

                actions.OpenComponent<MudButton>(19);
                actions.AddComponentParameter(20, "id", "YesNoCancelNoBtn");
                actions.AddComponentParameter(21, "Variant", Variant.Outlined);
                actions.AddComponentParameter(22, "Color", Color.Primary);
                actions.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNoClicked));
                actions.AddComponentParameter(24, "ChildContent", new RenderFragment(text => text.AddContent(25, NoText)));
                actions.CloseComponent();
                actions.AddMarkupContent(26, "\r\n        ");

                actions.OpenComponent<MudButton>(27);
                actions.AddComponentParameter(28, "id", "YesNoCancelYesBtn");
                actions.AddComponentParameter(29, "Variant", Variant.Filled);
                actions.AddComponentParameter(30, "Color", YesColor);
                actions.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnYesClicked));
                actions.AddComponentParameter(32, "ChildContent", new RenderFragment(text => text.AddContent(33, YesText)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", new[]
            {
                "yesNoCancelDialog",
            });
        }
        /// <summary>
        /// The title goes to the service as the dialog title, not as the Title parameter, so the
        /// Title property keeps its empty default here.
        /// </summary>
        public static async Task<bool?> ShowAsync(IDialogService dialogService, string title, string text, string yesText = "", string noText = "", string cancelText = "", Color yesColor = Color.Primary)
        {
            var parameters = new DialogParameters();
            parameters.Add("Text", text);
            parameters.Add("YesText", !string.IsNullOrEmpty(yesText) ? yesText : Strings.Yes);
            parameters.Add("NoText", !string.IsNullOrEmpty(noText) ? noText : Strings.No);
            parameters.Add("CancelText", !string.IsNullOrEmpty(cancelText) ? cancelText : Strings.Cancel);
            parameters.Add("YesColor", yesColor);
            // BackdropClick false stops clicks outside the dialog from closing it, so the user
            // must pick one of the buttons.
            var options = new DialogOptions { BackdropClick = false };
            var dialog = await dialogService.ShowAsync<YesNoCancelDialog>(title, parameters, options);
            // Completes when the dialog is closed or canceled.
            var result = await dialog.Result;
            // The expression parses as (result?.Canceled ?? true) ? null : Data as bool?. A null
            // result counts as canceled. No, for example, gives Canceled false with Data false, so
            // false is returned, while Cancel gives Canceled true and returns null.
            return result?.Canceled ?? true ? null : result.Data as bool?;
        }
        private void OnYesClicked()
        {
            MudDialog?.Close(DialogResult.Ok(true));
        }
        private void OnNoClicked()
        {
            MudDialog?.Close(DialogResult.Ok(false));
        }
        private void OnCancelClicked()
        {
            // Marks the result canceled, which ShowAsync maps to null.
            MudDialog?.Cancel();
        }
    }
}
