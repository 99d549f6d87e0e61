/*
 * Code-behind for a debug page that forwards UI actions to the commands of fluidTestViewModel.
 * Each action has a matching Can method that asks the command's CanExecute with the same kind of
 * argument. Text fields hold what the user typed, and that text is wrapped into a new parameter
 * object on every call, so each command sees the current input.
 */
using Selrodex.UnifiedClient.ViewModels.Models.Fluid;
using System;
using System.Windows.Input;

namespace Selrodex.UnifiedClient.SharedUI.DebugPages
{
    /// <summary>
    /// A page for testing the Fluid Relay API.
    /// </summary>
    public partial class FluidTestPage : IDisposable
    {
        /// <summary>
        /// Container id typed by the user; it starts as an empty string, not null, before being
        /// wrapped into GetContainerParameters.
        /// </summary>
        private string _getContainerId = string.Empty;
        private string _setSharedMapTestValue = string.Empty;
        /// <summary>
        /// Every shared-map write from this page uses this one fixed key, so only the value changes
        /// between calls.
        /// </summary>
        private const string TestSharedMapKey = "test-shared-map-key";

        protected override void OnInitialized()
        {
            InitializeTracking("debugPages", "fluidTest");
            SetBindingContext(fluidTestViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Runs through the ICommand interface with a null parameter, the same null that
        /// CanCreateContainer passes to CanExecute.
        /// </summary>
        private void CreateContainer()
        {
            ((ICommand)fluidTestViewModel.CreateContainerCommand).Execute(null);
        }

        private bool CanCreateContainer()
        {
            return ((ICommand)fluidTestViewModel.CreateContainerCommand).CanExecute(null);
        }

        private void DisconnectContainer()
        {
            ((ICommand)fluidTestViewModel.DisconnectContainerCommand).Execute(null);
        }

        private bool CanDisconnectContainer()
        {
            return ((ICommand)fluidTestViewModel.DisconnectContainerCommand).CanExecute(null);
        }

        private void GetContainer()
        {
            // The parameter object is rebuilt from _getContainerId on each call, so later edits to
            // the field take effect.
            fluidTestViewModel.GetContainerCommand.Execute(new GetContainerParameters(_getContainerId));
        }

        private bool CanGetContainer()
        {
            return ((ICommand)fluidTestViewModel.CreateContainerCommand).CanExecute(new GetContainerParameters(_getContainerId));
        }

        private void SetSharedMapValue()
        {
            fluidTestViewModel.SetSharedMapTestValueCommand.Execute(new SetSharedMapValueParameters(TestSharedMapKey, _setSharedMapTestValue));
        }

        private bool CanSetSharedMapValue()
        {
            // Builds the same key and value pair that SetSharedMapValue passes to Execute, so this
            // check tests exactly the input that would be written.
            return fluidTestViewModel.SetSharedMapTestValueCommand.CanExecute(new SetSharedMapValueParameters(TestSharedMapKey, _setSharedMapTestValue));
        }
    }
}
