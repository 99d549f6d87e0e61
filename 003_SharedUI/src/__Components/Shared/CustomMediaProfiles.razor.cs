/*
 * Blazor code-behind that lets the user add, edit and delete custom media profiles held by an
 * injected view model, and reports the results to its parent through two two-way bound parameter
 * pairs. After the first render it compares the incoming settings JSON with the view model's own
 * serialization and, if they differ, calls the view model's reset and requests a re-render. Each
 * item update or deletion re-serializes the view model's profiles into the JSON callback, and also
 * updates the selected profile name when the affected item was the current default.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public partial class CustomMediaProfiles : NowComponent
{
    [Inject] private IMediaProfilesViewModel mediaProfilesViewModel { get; set; } = null!;

    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string CustomMediaProfilesSettingsJson { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> CustomMediaProfilesSettingsJsonChanged { get; set; }
    [Parameter] public string SelectedMediaProfileName { get; set; } = "Auto";
    [Parameter] public EventCallback<string> SelectedMediaProfileNameChanged { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new string[]
        {
            "customMediaProfiles"
        });

        SetBindingContext(mediaProfilesViewModel);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // This check runs only on the first render; later changes to the parameter do not trigger
        // a reset here.
        if (firstRender && CustomMediaProfilesSettingsJson != mediaProfilesViewModel.GetNewCustomMediaProfilesSettingsJson())
        {
            mediaProfilesViewModel.ResetCustomMediaProfileItems();
            InvokeStateHasChanged();
        }
    }

    public void Dispose()
    {
        base.Dispose();
    }

    private void AddNewProfile()
    {
        // The fresh GUID gives each new item its own id even when several share the untitled name,
        // and IsNew makes IsAddingNewProfile true until the view model clears it.
        CustomMediaProfileItemComponentDM newCustomMediaProfileItem = new()
        {
            Id = Guid.NewGuid().ToString(),
            Name = Strings.UntitledMediaProfile,
            IsExpanded = true,
            IsNew = true
        };

        mediaProfilesViewModel.AddNewMediaProfileCommand.Execute(newCustomMediaProfileItem);
    }

    private void OnCustomMediaProfileItemUpdated(CustomMediaProfileItemComponentDM updatedCustomMediaProfileItem)
    {
        if (updatedCustomMediaProfileItem.IsCurrentDefaultProfile)
        {
            SelectedMediaProfileNameChanged.InvokeAsync(updatedCustomMediaProfileItem.Name);
        }

        // The JSON is rebuilt from all of the view model's items, not from the single updated
        // item.
        CustomMediaProfilesSettingsJsonChanged.InvokeAsync(mediaProfilesViewModel.GetNewCustomMediaProfilesSettingsJson());
        InvokeStateHasChanged();
    }

    private void OnCustomMediaProfileItemDeleted(CustomMediaProfileItemComponentDM _deletedCustomMediaProfileItem)
    {
        if (_deletedCustomMediaProfileItem.IsCurrentDefaultProfile)
        {
            // Deleting the default profile falls back to "Auto", the same value
            // SelectedMediaProfileName starts with.
            SelectedMediaProfileNameChanged.InvokeAsync("Auto");
        }

        CustomMediaProfilesSettingsJsonChanged.InvokeAsync(mediaProfilesViewModel.GetNewCustomMediaProfilesSettingsJson());
        InvokeStateHasChanged();
    }

    /// <summary>
    /// True while any item in the view model is still flagged IsNew.
    /// </summary>
    private bool IsAddingNewProfile => mediaProfilesViewModel.CustomMediaProfileItems.Any(x => x.IsNew);
}
