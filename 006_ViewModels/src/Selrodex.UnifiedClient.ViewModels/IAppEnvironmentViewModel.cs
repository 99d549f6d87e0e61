/*
 * Holds the selected app environment, with an async command to apply it and a synchronous one to
 * reset it.
 */
using CommunityToolkit.Mvvm.Input;
using static Selrodex.UnifiedClient.Utility.AppEnvironment.AppEnvironmentHelper;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAppEnvironmentViewModel : IViewModelBase
{
    AppEnvironment AppEnvironment { get; set; }
    IAsyncRelayCommand UpdateAppEnvironmentCommand { get; }
    IRelayCommand ResetAppEnvironmentCommand { get; }
}
