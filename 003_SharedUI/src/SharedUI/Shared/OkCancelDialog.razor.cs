/*
 * Shows a confirmation dialog with Cancel and OK buttons, built in code rather than markup.
 * Callers usually open it through ShowOkCancelDialog, which fills the dialog parameters and
 * applies default button labels. MudBlazor then cascades the dialog instance into MudDialog, and
 * Ok and Cancel use it to close the dialog with a result. Destructive switches the OK button to
 * the error colour and changes its id. AffectedItems adds a bullet list under the message.
 */
using SelrodexColor = MudBlazor.Color;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class OkCancelDialog : NowComponent
{
	/// <summary>
	/// Supplied by MudBlazor when the dialog is opened through the dialog service. Ok and Cancel
	/// complete the caller's dialog reference through it.
	/// </summary>
	[CascadingParameter] MudDialogInstance MudDialog { get; set; } = null!;
	[Parameter, EditorRequired] public string Context { get; set; } = string.Empty;
    [Parameter] public bool Destructive { get; set; }
    [Parameter, EditorRequired] public string ConfirmationText { get; set; } = string.Empty;
    [Parameter] public List<string>? AffectedItems { get; set; }
    [Parameter] public string OkText { get; set; } = Strings.Ok;
    [Parameter] public string CancelText { get; set; } = Strings.Cancel;

    SelrodexColor OkColor => Destructive ? SelrodexColor.Error : SelrodexColor.Info;
    string CancelBtnId => Context + "CancelBtn";
    /// <summary>
    /// With Context "user", the ids are "userCancelBtn" and, for OK, "userOkBtn", or
    /// "userDeleteBtn" when Destructive. Both are then passed through BuildId.
    /// </summary>
    string OkBtnId => Context + (Destructive ? "Delete" : "Ok") + "Btn";
    string OkStyle => Destructive ? "background-color:var(--mud-palette-error-darken)" : "background-color:var(--mud-palette-info-darken);";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "id", BuildId(""));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudSpacer>(3);
            content.CloseComponent();
            content.OpenComponent<MudText>(4);
            // Keeps line breaks inside ConfirmationText visible instead of collapsing them into
            // spaces.
            content.AddAttribute(5, "Style", "white-space-collapse: preserve-breaks;");
            content.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, ConfirmationText)));
            content.CloseComponent();
            // A null list fails this check just as an empty one does, so neither renders the
            // Markdown block.
            if (AffectedItems?.Count > 0)
            {
                var itemList = string.Empty;
                // Builds one Markdown bullet per item, so ["a", "b"] becomes "- a\n- b\n" and
                // MudMarkdown renders it as a list. Item text goes in as is, so Markdown
                // characters inside an item are interpreted too.
                foreach (var item in AffectedItems)
                {
                    itemList += "- " + item + "\n";
                }
                content.OpenComponent<MudMarkdown>(8);
                content.AddAttribute(9, "Value", itemList);
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(10, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudStack>(11);
            actions.AddAttribute(12, "Row", true);
            actions.AddAttribute(13, "Class", "p-3");
            actions.AddAttribute(14, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(15);
                stack.AddAttribute(16, "id", BuildId(CancelBtnId));
                stack.AddAttribute(17, "Variant", Variant.Outlined);
                stack.AddAttribute(18, "Color", SelrodexColor.Info);
                stack.AddAttribute(19, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                stack.AddAttribute(20, "FullWidth", true);
                stack.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                stack.AddAttribute(22, "ChildContent", (RenderFragment)(label => label.AddContent(23, CancelText)));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(24);
                stack.AddAttribute(25, "id", BuildId(OkBtnId));
                stack.AddAttribute(26, "Variant", Variant.Filled);
                stack.AddAttribute(27, "Color", OkColor);
                stack.AddAttribute(28, "Style", OkStyle);
                stack.AddAttribute(29, "FullWidth", true);
                stack.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
                stack.AddAttribute(31, "ChildContent", (RenderFragment)(label => label.AddContent(32, OkText)));
                stack.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

	protected override void OnInitialized()
    {
		InitializeTracking("shared", new[] { "okCancelDialog" });
	}

    /// <summary>
    /// The keys given to DialogParameters must match the parameter property names exactly, because
    /// MudBlazor assigns the values by name.
    /// </summary>
    public static IDialogReference ShowOkCancelDialog(IDialogService dialogService, string header, string context, string confirmationText,
        bool destructive = false, string okText = "", string cancelText = "", List<string>? affectedItems = null)
    {
        var parameters = new DialogParameters();
        parameters.Add("Context", context);
        parameters.Add("ConfirmationText", confirmationText);
        parameters.Add("Destructive", destructive);
        // An empty okText gives Strings.Delete for destructive dialogs and Strings.Ok otherwise.
        // This replaces the property's own default.
        parameters.Add("OkText", !string.IsNullOrEmpty(okText) ? okText : (destructive ? Strings.Delete : Strings.Ok));
        parameters.Add("CancelText", !string.IsNullOrEmpty(cancelText) ? cancelText : Strings.Cancel);
        parameters.Add("AffectedItems", affectedItems);

        // BackdropClick = false keeps a click outside the dialog from dismissing it. Callers await
        // the returned reference's Result to learn which button was pressed.
        return dialogService.Show<OkCancelDialog>(header, parameters, new DialogOptions { BackdropClick = false });
    }

    void Ok()
    {
		// Closes with an OK result carrying true, which a caller tells apart from Cancel by its
		// Canceled flag being false.
		MudDialog?.Close(DialogResult.Ok(true));
    }

	void Cancel()
	{
		// Closes with a cancelled result, which callers see as Canceled being set.
		MudDialog?.Cancel();
	}
}
