using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.Fluid;

namespace Selrodex.UnifiedClient.ViewModels.Fluid
{
    public partial class FluidTestViewModel : ViewModelBase<FluidNotificationCodeDM>, IFluidTestViewModel
    {
        /// <summary>
        /// The shared map key used for the test value.
        /// </summary>
        private const string TestSharedMapKey = "test-shared-map-key";

        /// <summary>
        /// The fluid service provider instance.
        /// </summary>
        private readonly IFluidServiceProvider _fluidServiceProvider;

        /// <summary>
        /// The shared map container.
        /// </summary>
        private ISharedMapContainer _sharedMapContainer;

        /// <summary>
        /// The container id.
        /// </summary>
        [ObservableProperty]
        private string containerId = string.Empty;

        /// <summary>
        /// The shared map test value.
        /// </summary>
        [ObservableProperty]
        private string sharedMapTestValue = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="FluidTestViewModel"/> class.
        /// </summary>
        /// <param name="fluidServiceProvider">The fluid service provider.</param>
        public FluidTestViewModel(IFluidServiceProvider fluidServiceProvider)
        {
            _fluidServiceProvider = fluidServiceProvider;
            _fluidServiceProvider.NotificationRaised += FluidServiceProvider_NotificationRaised;
        }

        /// <summary>
        /// Handles the NotificationRaised event of the FluidServiceProvider control.
        /// </summary>
        /// <param name="args">The <see cref="NotificationArgs{FluidNotificationCode, object}"/> instance containing the event data.</param>
        private void FluidServiceProvider_NotificationRaised(NotificationArgs<FluidNotificationCode, object> args)
        {
        }

        /// <summary>
        /// Determines whether this instance can create container.
        /// </summary>
        /// <returns>bool.</returns>
        private bool CanCreateContainer()
        {
            return _sharedMapContainer == null;
        }

        /// <summary>
        /// Create Container.
        /// </summary>
        /// <returns>Task.</returns>
        [RelayCommand(CanExecute = nameof(CanCreateContainer))]
        private async Task CreateContainerAsync()
        {
            _sharedMapContainer = await _fluidServiceProvider.CreateSharedMapContainerAsync("User Name", "UserId");
            _sharedMapContainer.SharedMapValueChanged += _sharedMapContainer_SharedMapValueChanged;
            ContainerId = _sharedMapContainer.ContainerId;
        }

        /// <summary>
        /// Determines whether this instance can disconnect container.
        /// </summary>
        /// <returns>bool.</returns>
        private bool CanDisconnectContainer()
        {
            return _sharedMapContainer != null;
        }

        /// <summary>
        /// Disconnect Container.
        /// </summary>
        /// <returns>Task.</returns>
        [RelayCommand(CanExecute = nameof(CanDisconnectContainer))]
        private async Task DisconnectContainerAsync()
        {
            if (_sharedMapContainer != null)
            {
                _sharedMapContainer.SharedMapValueChanged -= _sharedMapContainer_SharedMapValueChanged;
                await _sharedMapContainer.DisconnectAsync();
                _sharedMapContainer = null;
                ContainerId = string.Empty;
                SharedMapTestValue = string.Empty;
            }
        }

        /// <summary>
        /// Determines whether this instance can get container.
        /// </summary>
        /// <returns>bool.</returns>
        private bool CanGetContainer()
        {
            return _sharedMapContainer == null;
        }

        /// <summary>
        /// Get Container.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Task.</returns>
        [RelayCommand(CanExecute = nameof(CanGetContainer))]
        private async Task GetContainerAsync(GetContainerParameters parameters)
        {
            _sharedMapContainer = await _fluidServiceProvider.GetSharedMapContainerAsync("User Name", "UserId", parameters.ContainerId);
            _sharedMapContainer.SharedMapValueChanged += _sharedMapContainer_SharedMapValueChanged;
            ContainerId = _sharedMapContainer.ContainerId;
            SharedMapTestValue = await _sharedMapContainer.GetSharedMapValueAsync<string>(TestSharedMapKey) ?? string.Empty;
        }

        /// <summary>
        /// Determines whether this instance can set shared map test value.
        /// </summary>
        /// <returns>bool.</returns>
        private bool CanSetSharedMapTestValue()
        {
            return _sharedMapContainer != null;
        }

        /// <summary>
        /// Set Shared Map Test Value.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Task.</returns>
        [RelayCommand(CanExecute = nameof(CanSetSharedMapTestValue))]
        private async Task SetSharedMapTestValueAsync(SetSharedMapValueParameters parameters)
        {
            if (_sharedMapContainer != null)
            {
                await _sharedMapContainer.SetSharedMapValueAsync(TestSharedMapKey, parameters.Value);
            }
        }

        /// <summary>
        /// Shared Map Value Changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private async void _sharedMapContainer_SharedMapValueChanged(object? sender, SharedMapValueChangedEventArgs e)
        {
            if (_sharedMapContainer != null && e.Key.Equals(TestSharedMapKey))
            {
                SharedMapTestValue = await _sharedMapContainer.GetSharedMapValueAsync<string>(TestSharedMapKey) ?? string.Empty;
            }
        }
    }
}
