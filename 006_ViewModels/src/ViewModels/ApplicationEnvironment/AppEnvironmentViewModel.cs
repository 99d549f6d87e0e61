/*
 * Holds an editable copy of the app environment and pushes it to the environment service on
 * command. The copy is re-synced from the service whenever the service's value changes or an
 * update fails.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using static Selrodex.UnifiedClient.Utility.AppEnvironment.AppEnvironmentHelper;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class AppEnvironmentViewModel : ViewModelBase, IAppEnvironmentViewModel
{
    private readonly IAppEnvironmentService _appEnvironmentService;

    public AppEnvironmentViewModel(IAppEnvironmentService appEnvironmentService)
    {
        _appEnvironmentService = appEnvironmentService;

        _appEnvironmentService.RegisterPropertyChangedCallback(s => s.AppEnvironment, HandleAppEnvironmentChanged);
    }

    /// <summary>
    /// The bound value the user edits; it can differ from the service's value until it is saved or
    /// reset.
    /// </summary>
    [ObservableProperty]
    private AppEnvironment appEnvironment;

    [RelayCommand]
    protected async Task UpdateAppEnvironmentAsync()
    {
        try
        {
            if (IsBusy) return;

            IsBusy = true;

            await _appEnvironmentService.UpdateAppEnvironmentAsync(AppEnvironment);
        }
        catch (Exception)
        {
            // On failure the edit is discarded and the service's current value is restored.
            ResetAppEnvironment();
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    protected void ResetAppEnvironment()
    {
        ResetAppEnvironmentInternal();
    }

    private void HandleAppEnvironmentChanged()
    {
        ResetAppEnvironmentInternal();
    }

    private void ResetAppEnvironmentInternal()
    {
        // Overwrites any unsaved edit with the service's value.
        AppEnvironment = _appEnvironmentService.AppEnvironment;
    }
}
