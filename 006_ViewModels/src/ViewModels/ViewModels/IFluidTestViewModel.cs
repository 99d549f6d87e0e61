/*
 * Test contract for a Fluid container: its id and a shared map test value. Async commands create,
 * get or disconnect the container and set the shared map value, and each command with a parameter
 * takes its own parameter type.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.Fluid;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IFluidTestViewModel : IViewModelBase<FluidNotificationCodeDM>
{
    #region Internal Fluid Container

    string ContainerId { get; }

    string SharedMapTestValue { get; }

    #region Commands

    IAsyncRelayCommand CreateContainerCommand { get; }

    IAsyncRelayCommand DisconnectContainerCommand { get; }

    IAsyncRelayCommand<GetContainerParameters> GetContainerCommand { get; }

    IAsyncRelayCommand<SetSharedMapValueParameters> SetSharedMapTestValueCommand { get; }

    #endregion

    #endregion
}
