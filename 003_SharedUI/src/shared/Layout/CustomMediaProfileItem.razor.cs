/*
 * Edits one custom media profile: OnParametersSet copies the parent's profile into local name,
 * height, frame-rate and bit-rate fields, and the markup edits those fields. Saving builds a new
 * profile from them, runs the view model's update command, then raises the updated callback.
 * Deleting does the same with the delete command and the profile last received. While the name is
 * being edited, incoming parameters do not overwrite the fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public partial class CustomMediaProfileItem : NowComponent
{
    [Parameter]
    public CustomMediaProfileItemComponentDM CustomMediaProfile { get; set; } = new();

    [Parameter]
    public EventCallback<CustomMediaProfileItemComponentDM> OnCustomMediaProfileItemUpdated { get; set; }

    [Parameter]
    public EventCallback<CustomMediaProfileItemComponentDM> OnCustomMediaProfileItemDeleted { get; set; }

    [Inject]
    private IMediaProfilesViewModel mediaProfilesViewModel { get; set; } = null!;

    /// <summary>
    /// Both lists start with 0, the value OnParametersSet assigns when a limit is null.
    /// </summary>
    private IReadOnlyList<int> _frameHeights = [0, 180, 240, 360, 540, 720];
    private IReadOnlyList<int> _frameRates = [0, 5, 10, 15, 20, 25, 30];
    /// <summary>
    /// Keys are kbps values, and 0 is labelled Auto.
    /// </summary>
    private IReadOnlyDictionary<int, string> _bitRates = new Dictionary<int, string>()
    {
        { 0, "Auto" },
        { 15, $"15 kbps (<180p {_bitrateText})" },
        { 175, $"175 kbps (~180p {_bitrateText})" },
        { 400, $"400 kbps (~240p {_bitrateText})" },
        { 1125, $"1125 kbps (~540p {_bitrateText})" },
        { 2500, $"2500 kbps (~720p {_bitrateText})" },
    };

    private string _name = string.Empty;
    private int _bitRate;
    private int _frameHeight;
    private int _frameRate;
    private bool _isEditingName = false;
    private CustomMediaProfileItemComponentDM _originalCustomMediaProfile = new();

    private static string _bitrateText = Strings.BitRate.ToLower().Replace(" ", string.Empty);

    protected override void OnInitialized()
    {
        // The key uses the name without spaces, so "My Profile" becomes "MyProfile". It is set
        // only once, so a later rename keeps the first key.
        InitializeTracking("shared", ["customMediaProfileItem", CustomMediaProfile.Name.Replace(" ", string.Empty)]);
    }

    protected override void OnParametersSet()
    {
        // This stops a parent re-render from replacing the user's unsaved input.
        if (!_isEditingName)
        {
            _originalCustomMediaProfile = CustomMediaProfile;
            _name = CustomMediaProfile.Name;
            _frameHeight = CustomMediaProfile.MaxHeight ?? default;
            _frameRate = CustomMediaProfile.MaxFrameRate ?? default;
            _bitRate = CustomMediaProfile.MaxBitRate ?? default;
        }
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    private void UpdateProfile()
    {
        _isEditingName = false;

        var updatedProfile = GetCustomMediaProfileItem();

        mediaProfilesViewModel.UpdateMediaProfileCommand.Execute(updatedProfile);
        // The parent gets the rebuilt profile, not the original parameter.
        OnCustomMediaProfileItemUpdated.InvokeAsync(updatedProfile);
    }

    private void DeleteProfile()
    {
        _isEditingName = false;

        // A name typed but not saved does not change which profile is deleted.
        mediaProfilesViewModel.DeleteMediaProfileCommand.Execute(_originalCustomMediaProfile);
        OnCustomMediaProfileItemDeleted.InvokeAsync(_originalCustomMediaProfile);
    }

    private CustomMediaProfileItemComponentDM GetCustomMediaProfileItem()
    {
        var customMediaProfileItem = new MediaProfileDM()
        {
            Id = _originalCustomMediaProfile.Id,
            Name = _name,
            MaxHeight = _frameHeight,
            MaxFrameRate = _frameRate,
            MaxBitRate = _bitRate,
        };

        // The editor does not change Id or the default-profile flag, so both come from the
        // original.
        return customMediaProfileItem.ToCustomMediaProfileItemComponentDM(_originalCustomMediaProfile.IsCurrentDefaultProfile);
    }

    private static IEnumerable<string> RequireFieldCheck(string arg)
    {
        var errors = new List<string>();

        if (string.IsNullOrEmpty(arg))
            errors.Add(Strings.Required);

        return errors;
    }

    private IEnumerable<string> CustomMediaProfileNameCheck(string arg)
    {
        var errors = RequireFieldCheck(arg).ToList();

        // The profile's own current name is allowed, so an unchanged name passes. Typing "High"
        // when another profile is named "High" adds the error.
        if (mediaProfilesViewModel.CustomMediaProfileItems.Any(x => x.Name == arg && x.Name != CustomMediaProfile.Name))
            errors.Add(string.Format(Strings.ItemAlreadyExistsWithNamePartial, Strings.MediaProfile.ToLower()));

        return errors;
    }

    private void OnEditingName()
    {
        // UpdateProfile or DeleteProfile clears this again.
        _isEditingName = true;
    }
}
