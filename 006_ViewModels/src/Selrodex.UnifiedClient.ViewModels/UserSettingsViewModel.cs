/*
 * Holds an editable UserSettingsDM copy of the settings kept by IUserSettingsService. The copy is
 * mapped from the service at construction, whenever the service reports new settings, and on
 * reset. Saving maps the copy back to UserSettings and sends it; on any failure the edits are
 * discarded by reloading from the service.
 */
using System.Threading.Tasks;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.UserSettings;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.VisualStudio.Threading;
using MudBlazor;
using UserSettings = Selrodex.UnifiedClient.Services.Models.UserSettings.UserSettings;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class UserSettingsViewModel : ViewModelBase, IUserSettingsViewModel
{
    private readonly IUserSettingsService _userSettingsService;
    private readonly IMapper _mapper;

    public UserSettingsViewModel(
        IUserSettingsService userSettingsService,
        IMapper mapper)
    {
        _userSettingsService = userSettingsService;
        _mapper = mapper;
        // Registered before the first load, so later service updates replace the edited copy,
        // unsaved edits included.
        _userSettingsService.RegisterPropertyChangedCallback(s => s.UserSettings, HandleUserSettingsChanged);
        ResetUserSettingsInternal();
    }

    [ObservableProperty]
    private UserSettingsDM _userSettings = new();

    [RelayCommand(CanExecute = nameof(CanUpdateUserSettings))]
    protected async Task UpdateUserSettingsAsync()
    {
        try
        {
            if (IsBusy)
            {
                return;
            }

            // Both command guards, CanUpdateUserSettings and CanResetUserSettings, read this flag.
            IsBusy = true;
            await _userSettingsService.UpdateUserSettingsAsync(_mapper.Map<UserSettings>(UserSettings));

            return;
        }
        catch (System.Exception)
        {
            // The exception is swallowed; the view instead falls back to the service's current
            // settings.
            ResetUserSettings();
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanResetUserSettings))]
    protected void ResetUserSettings()
    {
        ResetUserSettingsInternal();
    }

    private void HandleUserSettingsChanged()
    {
        ResetUserSettingsInternal();
    }

    private void ResetUserSettingsInternal()
    {
        // Assigns a new instance, so bindings see a property change rather than edited fields.
        UserSettings = _mapper.Map<UserSettingsDM>(_userSettingsService.UserSettings);
    }

    private bool CanUpdateUserSettings()
    {
        return !IsBusy;
    }

    private bool CanResetUserSettings()
    {
        return !IsBusy;
    }
}
