/*
 * Renders a dialog listing the groups passed in and lets the user click groups to select or
 * deselect them. It then sends the selected groups to the view model's create-groups command.
 * Selection is kept as a set of external group ids. Clicking an entry toggles its id in the set,
 * and each render derives the entry's CSS class from membership in that set. Save is enabled only
 * when at least one group is selected and the view model is not busy. Once the command finishes,
 * the dialog closes itself.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Group;

public class ImportGroupsDialog : NowComponent, IDisposable
{
    [Inject]
    private IGroupSettingsAppConfigurationViewModel viewModel { get; set; } = null!;
    
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Required parameter supplied by `Show`: the full list to choose from, also used on save to
    /// turn selected ids back into group objects.
    /// </summary>
    [Parameter]
    public required List<EntraGroupDM> EntraGroups { get; set; }

    /// <summary>
    /// Holds the external ids of the currently selected groups. It starts empty, so Save is
    /// disabled until the first click.
    /// </summary>
    private HashSet<string> selectedGroupIds = [];

    public static IDialogReference Show(IDialogService dialogService,
        List<EntraGroupDM> entraGroups)
    {
        return dialogService.Show<ImportGroupsDialog>(Strings.SelectGroups, new DialogParameters
        {
            { nameof(EntraGroups), entraGroups },
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudPaper>(3);
            content.AddComponentParameter(4, "Class", "overflow-auto");
            content.AddComponentParameter(5, "MaxHeight", "300px");
            content.AddComponentParameter(6, "Width", "400px");
            content.AddAttribute(7, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<Collection<EntraGroupDM>>(8);
                paper.AddComponentParameter(9, "Items", (IEnumerable<EntraGroupDM>)EntraGroups);
                paper.AddComponentParameter(10, "Spacing", 0);
                // Each item is a div whose class reflects selection, wrapping clickable text.
                // Clicking it toggles that group's id and re-renders, so the class switches
                // between selected and unselected.
                paper.AddAttribute(11, "ItemTemplate", (RenderFragment<EntraGroupDM>)(group => item =>
                {
                    item.OpenElement(12, "div");
                    item.AddAttribute(13, "class", GetGroupClass(group.ExternalGroupId));
                    item.AddAttribute(14, "b-aslxcajtog");
                    item.OpenComponent<MudText>(15);
                    item.AddComponentParameter(16, "Class", "pa-3");
                    item.AddComponentParameter(17, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleGroupSelected(group.ExternalGroupId)));
                    item.AddAttribute(18, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(19, group.DisplayName);
                    }));
                    item.CloseComponent();
                    item.CloseElement();
                }));
                paper.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(20, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudStack>(21);
            actions.AddComponentParameter(22, "Row", true);
            actions.AddComponentParameter(23, "Class", "p-3");
            actions.AddAttribute(24, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(25);
                stack.AddComponentParameter(26, "id", BuildId("cancelBtn"));
                stack.AddComponentParameter(27, "Variant", Variant.Outlined);
                stack.AddComponentParameter(28, "Color", Color.Surface);
                stack.AddComponentParameter(29, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                stack.AddComponentParameter(30, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog?.Close()));
                stack.AddAttribute(31, "ChildContent", (RenderFragment)(label => label.AddContent(32, Strings.Cancel)));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(34);
                stack.AddComponentParameter(35, "id", BuildId("confirmBtn"));
                stack.AddComponentParameter(36, "Variant", Variant.Filled);
                stack.AddComponentParameter(37, "Color", Color.Info);
                stack.AddComponentParameter(38, "Style", "background-color:var(--mud-palette-info-darken);");
                stack.AddComponentParameter(39, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
                // Disabled when nothing is selected (Count 0) or while the view model is busy,
                // which prevents an empty import and double submits.
                stack.AddComponentParameter(40, "Disabled", selectedGroupIds.Count < 1 || viewModel.IsBusy);
                stack.AddAttribute(41, "ChildContent", (RenderFragment)(label => label.AddContent(42, Strings.Save)));
                stack.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("group", "importDialog");
        SetBindingContext(viewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    private async Task OnSaveClicked()
    {
        // Filters the original list rather than the set, so the groups reach the command in their
        // listed order with their full data. For example, with groups A, B, C and ids {C, A}
        // selected, the result is [A, C].
        var groups = EntraGroups.Where(group => selectedGroupIds.Contains(group.ExternalGroupId)).ToList();
        await viewModel.CreateGroupsCommand.ExecuteAsync(groups);
        // Runs only after the awaited command returns. If the command throws, this line is not
        // reached and the dialog stays open.
        MudDialog?.Close();
    }

    void ToggleGroupSelected(string groupId)
    {
        // `HashSet.Add` returns false when the id is already present, and then the id is removed.
        // So the first click on "x" selects it and the second click deselects it.
        if (!selectedGroupIds.Add(groupId)) selectedGroupIds.Remove(groupId);
    }

    string GetGroupClass(string groupId)
    {
        // Recomputed on every render from the set, so the class always matches the current
        // selection.
        return selectedGroupIds.Contains(groupId) ? "group-container-selected" : "group-container";
    }
}
