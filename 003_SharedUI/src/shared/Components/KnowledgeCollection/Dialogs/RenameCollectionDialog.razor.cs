/*
 * Shows a dialog for renaming a knowledge collection, with the name edited through an injected
 * view model. On init the collection parameter is passed to the view model, and the name the view
 * model then holds is saved so that Cancel can restore it. The text field writes each keystroke
 * straight to the view model's CollectionName. An empty name disables the Rename button and stops
 * Enter from acting. Rename runs the view model's rename command and then closes the dialog with
 * Ok(true); Cancel puts the saved name back and cancels.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;

public class RenameCollectionDialog : NowComponent, IDisposable
{
    [CascadingParameter] MudDialogInstance? MudDialog { get; set; }

    [Parameter, EditorRequired]
    public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; } = default!;

    [Inject] IRenameKnowledgeCollectionViewModel viewModel { get; set; } = default!;

    /// <summary>
    /// Holds the name as it was before any edit. Cancel needs it because typed text goes into the
    /// view model right away, not only when the user confirms.
    /// </summary>
    string InitialCollectionName = string.Empty;
    /// <summary>
    /// This is worked out again on each access. Because it uses IsNullOrEmpty without trimming, a
    /// name of only spaces, such as "  ", counts as non-empty and enables Rename.
    /// </summary>
    bool CollectionNameIsEmpty => string.IsNullOrEmpty(viewModel.CollectionName);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudSpacer>(3);
            content.CloseComponent();
            content.AddMarkupContent(4, "\r\n        ");
            content.OpenComponent<MudTextField<string>>(5);
            content.AddComponentParameter(6, "id", BuildId("collectionNameEditing"));
            content.AddComponentParameter(7, "FullWidth", true);
            content.AddComponentParameter(8, "Variant", Variant.Outlined);
            content.AddComponentParameter(9, "AutoFocus", true);
            // Immediate raises ValueChanged on each keystroke rather than on blur. That keeps the
            // Disabled state and the Enter check in step with the text the user sees.
            content.AddComponentParameter(10, "Immediate", true);
            content.AddComponentParameter(11, "Lines", 1);
            content.AddComponentParameter(12, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, Enter));
            // Stops clicks in the field from bubbling up to the elements that contain it.
            content.AddEventStopPropagationAttribute(13, "onclick", true);
            content.AddComponentParameter(14, "Margin", Margin.Dense);
            content.AddComponentParameter(15, "Value", viewModel.CollectionName);
            content.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => viewModel.CollectionName = value));
            content.CloseComponent();
        }));
        builder.AddAttribute(17, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(18);
            actions.AddComponentParameter(19, "id", BuildId("cancelBtn"));
            actions.AddComponentParameter(20, "Variant", Variant.Outlined);
            actions.AddComponentParameter(21, "Color", Color.Info);
            actions.AddComponentParameter(22, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
            actions.AddComponentParameter(23, "FullWidth", LayoutViewModel.IsMobile);
            actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, Strings.Cancel)));
            actions.CloseComponent();
            actions.AddMarkupContent(27, "\r\n        ");
            actions.OpenComponent<MudButton>(28);
            actions.AddComponentParameter(29, "id", BuildId("renameBtn"));
            actions.AddComponentParameter(30, "Variant", Variant.Filled);
            actions.AddComponentParameter(31, "Color", Color.Info);
            actions.AddComponentParameter(32, "Style", "background-color:var(--mud-palette-info-darken);");
            actions.AddComponentParameter(33, "FullWidth", LayoutViewModel.IsMobile);
            actions.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Rename));
            // This is read again on each render, so the button turns on and off as the user types.
            actions.AddComponentParameter(35, "Disabled", CollectionNameIsEmpty);
            actions.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, Strings.Rename)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "dialogs", "rename");
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
        // This must run before the next line; otherwise the saved name would come from whatever
        // the view model held before this collection was set.
        viewModel.SetCurrentKnowledgeCollectionCommand.Execute(CurrentKnowledgeCollection);
        InitialCollectionName = viewModel.CollectionName;
    }

    public new void Dispose()
        => base.Dispose();

    async Task Rename()
    {
        // The dialog closes only after the command's task has finished.
        await viewModel.RenameCollectionCommand.ExecuteAsync(null);
        MudDialog?.Close(DialogResult.Ok(true));
    }

    void Cancel()
    {
        // Undoes any typed edits in the view model before the dialog goes away.
        viewModel.CollectionName = InitialCollectionName;
        MudDialog?.Cancel();
    }

    public async void Enter(KeyboardEventArgs e)
    {
        if (!CollectionNameIsEmpty)
        {
            // Either the physical key code or the logical key is enough. For example, the keypad
            // key gives Code "NumpadEnter" and Key "Enter", and both of those pass.
            if (e.Code == "Enter" || e.Code == "NumpadEnter" || e.Key == "Enter")
            {
                await Rename();
            }
        }
    }
}
