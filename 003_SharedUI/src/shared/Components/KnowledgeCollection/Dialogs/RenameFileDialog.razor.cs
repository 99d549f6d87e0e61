/*
 * Shows a dialog for renaming a file given as FileName, where only the part before the extension
 * can be edited. On init the name is split with Path.GetExtension and
 * Path.GetFileNameWithoutExtension; the extension is set aside and added back when the user
 * confirms. The field writes to _renameFileName on each keystroke. Two checks, empty after
 * trimming and invalid, control the error text, the Rename button's Disabled state and the guards
 * in Rename and Enter. Confirming closes the dialog with the new full name as its data, while
 * Cancel closes it with no value.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;

public class RenameFileDialog : NowComponent, IDisposable
{
    /// <summary>
    /// The editable base name. It is trimmed only when the result is built, not while the user
    /// types.
    /// </summary>
    string? _renameFileName;
    /// <summary>
    /// Includes the leading dot; it is empty when FileName has none.
    /// </summary>
    string? _renameFileExtension;

    [CascadingParameter] MudDialogInstance? MudDialog { get; set; }

    [Parameter, EditorRequired]
    public string FileName { get; set; } = default!;

    bool FileNameIsEmpty => string.IsNullOrEmpty(_renameFileName?.Trim());
    /// <summary>
    /// This is false for an empty name, so the error message appears only once there is text. The
    /// validity check runs on the text as typed, before trimming.
    /// </summary>
    bool FileNameIsInvalid => !FileNameIsEmpty && !_renameFileName!.IsValidFileName();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudSpacer>(3);
            content.CloseComponent();
            // The error line is built only while the name is invalid, so it appears or disappears
            // on the render after each keystroke.
            if (FileNameIsInvalid)
            {
                content.OpenComponent<MudText>(4);
                content.AddComponentParameter(5, "Typo", Typo.body2);
                content.AddComponentParameter(6, "Color", Color.Error);
                content.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, Strings.FileNameInvalidChars)));
                content.CloseComponent();
            }
            content.OpenComponent<MudTextField<string>>(9);
            content.AddComponentParameter(10, "id", BuildId("fileNameEditing"));
            content.AddComponentParameter(11, "FullWidth", true);
            content.AddComponentParameter(12, "Variant", Variant.Outlined);
            content.AddComponentParameter(13, "AutoFocus", true);
            content.AddComponentParameter(14, "Immediate", true);
            content.AddComponentParameter(15, "Lines", 1);
            content.AddComponentParameter(16, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, Enter));
            content.AddEventStopPropagationAttribute(17, "onclick", true);
            content.AddComponentParameter(18, "Margin", Margin.Dense);
            content.AddComponentParameter(19, "Value", _renameFileName);
            content.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _renameFileName = value));
            content.CloseComponent();
        }));
        builder.AddAttribute(21, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(22);
            actions.AddComponentParameter(23, "id", BuildId("cancelBtn"));
            actions.AddComponentParameter(24, "Variant", Variant.Outlined);
            actions.AddComponentParameter(25, "Color", Color.Info);
            actions.AddComponentParameter(26, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
            actions.AddComponentParameter(27, "FullWidth", LayoutViewModel.IsMobile);
            actions.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, Strings.Cancel)));
            actions.CloseComponent();
            actions.AddMarkupContent(31, "\r\n        ");
            actions.OpenComponent<MudButton>(32);
            actions.AddComponentParameter(33, "id", BuildId("renameBtn"));
            actions.AddComponentParameter(34, "Variant", Variant.Filled);
            actions.AddComponentParameter(35, "Color", Color.Info);
            actions.AddComponentParameter(36, "Style", "background-color:var(--mud-palette-info-darken);");
            actions.AddComponentParameter(37, "FullWidth", LayoutViewModel.IsMobile);
            actions.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Rename));
            // Both checks are needed here, because an invalid but non-empty name would otherwise
            // leave the button enabled.
            actions.AddComponentParameter(39, "Disabled", FileNameIsEmpty || FileNameIsInvalid);
            actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, Strings.Rename)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "dialogs", "rename");
        StartProcessingBreakpointChanges();
        _renameFileExtension = Path.GetExtension(FileName);
        // Example: "report.final.pdf" gives ".pdf" and "report.final". A dotfile such as
        // ".gitignore" gives the whole name as its extension and an empty base, so the dialog
        // opens with Rename disabled.
        _renameFileName = Path.GetFileNameWithoutExtension(FileName);
    }

    public new void Dispose()
        => base.Dispose();

    void Rename()
    {
        // The checks are repeated because Enter also reaches this method, and Enter tests only for
        // an empty name. Example: a typed " summary " with ".pdf" set aside returns "summary.pdf".
        if (!FileNameIsEmpty && !FileNameIsInvalid)
            MudDialog?.Close(DialogResult.Ok(_renameFileName!.Trim() + _renameFileExtension));
    }

    /// <summary>
    /// Closes the dialog without a result; FileName itself is never changed.
    /// </summary>
    void Cancel()
        => MudDialog?.Cancel();

    public void Enter(KeyboardEventArgs e)
    {
        // An invalid name gets past this check but is then turned away inside Rename, so Enter
        // does nothing for it.
        if (!FileNameIsEmpty && (e.Code == "Enter" || e.Code == "NumpadEnter" || e.Key == "Enter"))
            Rename();
    }
}
