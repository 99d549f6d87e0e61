/*
 * Shows the details of one knowledge collection in a drawer and lets the user delete it. Each time
 * parameters are set, the passed collection is handed to the view model, and the display strings
 * below read the view model's copy. Deleting asks for confirmation in a destructive OK/Cancel
 * dialog, awaits the view model's delete, and then closes the info drawer through the drawer
 * manager.
 */
using System;
using System.Threading.Tasks;

using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers;

public partial class KnowledgeCollectionInfoDrawer : IDisposable
{
    [Inject]
    NavigationManager navManager { get; set; } = null!;

    [Inject]
    IDialogService Dialog { get; set; } = null!;

    [Inject]
    IKnowledgeCollectionInfoViewModel viewModel { get; set; } = null!;

    [Inject]
    IKnowledgeCollectionDrawerManager drawerManager { get; set; } = null!;

    [Parameter, EditorRequired]
    public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; } = null!;

    [Parameter]
    public bool PreviewMode { get; set; } = false;

    /// <summary>
    /// All display text reads this view model value rather than the parameter, so it shows whatever
    /// SetCurrentKnowledgeCollectionCommand last stored.
    /// </summary>
    private KnowledgeCollectionDM? CollectionDetails => viewModel.CurrentKnowledgeCollection;

    private string IntegrationId => $"{Resources.Strings.IntegrationId}: {CollectionDetails?.Integration?.Id}";
    private string IntegrationName => $"{Resources.Strings.IntegrationName}: {CollectionDetails?.Integration?.Name}";
    private string InfoText => $"{CollectionDetails?.Images.Count} {Resources.Strings.Images} | {CollectionDetails?.Calls.Count} {Resources.Strings.Calls}";
    private string InfoTextWithVideos => $"{CollectionDetails?.Images.Count} {Resources.Strings.Images} | {CollectionDetails?.Calls.Count} {Resources.Strings.Calls} | {CollectionDetails?.VideoRecordings.Count} {Resources.Strings.Videos}";
    /// <summary>
    /// When StartTime is null, ConvertDateTime yields an empty string, so the date slot in the
    /// format is left blank.
    /// </summary>
    private string CreatedText => string.Format(Resources.Strings.CreatedPartial, ConvertDateTime(CollectionDetails?.StartTime)) ?? "";

    /// <summary>
    /// Converts to local time first, then formats as weekday, full month name, two-digit day and
    /// four-digit year.
    /// </summary>
    private string ConvertDateTime(DateTime? dateTime) 
        => dateTime?.ToLocalTime().ToString("dddd, MMMM dd, yyyy") ?? string.Empty;

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "drawers", "info");
        SetBindingContext(viewModel);
    }

    /// <summary>
    /// Dispose unmanaged and managed objects and release resources
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Runs on every parameter update, so a different collection from the parent replaces the
        // view model's current one.
        viewModel.SetCurrentKnowledgeCollectionCommand.Execute(CurrentKnowledgeCollection);
    }

    private async Task ShowDeleteCollectionDialog()
    {
        var result = OkCancelDialog.ShowOkCancelDialog(
            dialogService: Dialog,
            confirmationText: string.Empty,
            context: "confirmDeleteCollection",
            header: Resources.Strings.DeleteCollection,
            destructive: true,
            cancelText: string.Empty);

        // A null dialog result counts as canceled, so only an explicit non-canceled answer
        // deletes.
        if (!((await result.Result)?.Canceled ?? true))
        {
            await OnDeleteCollectionClicked();
            // The drawer closes once the delete has finished, whatever bool the delete returned.
            drawerManager.CloseKCInfoDrawer();
        }
    }

    private async Task<bool> OnDeleteCollectionClicked() => await viewModel.DeleteCollectionAsync();

}
