/*
 * Builds a fixed-width confirmation dialog with a localized message and two buttons. Cancel
 * dismisses the surrounding MudBlazor dialog instance, and Confirm closes it with an Ok(true)
 * result. The dialog instance arrives as a cascading parameter, so whoever opened the dialog gets
 * either a cancelled result or an Ok result. The ids for the dialog and both buttons come from
 * BuildId.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.Resources;
namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
    public class ChangeAppEnvironmentDialog : NowComponent
    {
        /// <summary>
        /// The MudBlazor dialog host supplies this when the component is shown through it. Rendered
        /// anywhere else, it stays null, and both buttons do nothing because the calls are
        /// null-conditional.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance? MudDialog { get; set; }

        protected override void OnInitialized()
        {
            InitializeTracking("auth", new[] { "changeAppEnvironment" });
        }

        private void Confirm()
        {
            // Ok(true) is the only non-cancel outcome, so a caller can treat any non-cancelled
            // result as approval.
            MudDialog?.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            MudDialog?.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers carry on across the nested fragments and must stay constant
            // literals, because Blazor uses them to match frames between renders.
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "id", BuildId(""));
            builder.AddComponentParameter(2, "Style", "width:367px");
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(4);
                content.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, Strings.ChangeAppEnvironmentConfirmationText)));
                content.CloseComponent();
            }));
            builder.AddAttribute(7, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(8);
                actions.AddComponentParameter(9, "id", BuildId("cancelBtn"));
                actions.AddComponentParameter(10, "Variant", Variant.Outlined);
                actions.AddComponentParameter(11, "Color", Color.Surface);
                actions.AddComponentParameter(12, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                actions.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, Strings.Cancel)));
                actions.CloseComponent();
                // The literal whitespace between the two buttons keeps inline spacing between
                // them.
                actions.AddMarkupContent(16, "\r\n        ");
                actions.OpenComponent<MudButton>(17);
                actions.AddComponentParameter(18, "id", BuildId("confirmBtn"));
                actions.AddComponentParameter(19, "Variant", Variant.Filled);
                actions.AddComponentParameter(20, "Color", Color.Info);
                actions.AddComponentParameter(21, "Style", "background-color:var(--mud-palette-info-darken);");
                actions.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                actions.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, Strings.Confirm)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

    }
}
