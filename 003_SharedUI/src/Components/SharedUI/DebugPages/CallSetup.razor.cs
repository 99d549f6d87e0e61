/*
 * Code-behind for a call debug page: on initialization it starts tracking under a
 * "debugPages"/"callSetup" pair and sets callViewModel as the binding context, and disposal passes
 * straight to the base class.
 */
using System;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;
using Selrodex.UnifiedClient.SharedUI.DebugComponents;
using Selrodex.UnifiedClient.ViewModels.Call;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugPages
{
    /// <summary>
    /// A page for setting up and managing calls.
    /// </summary>
    public partial class CallSetup : IDisposable
    {
        private CallOptionsDrawer _callOptionsDrawer;

        protected override void OnInitialized()
        {
            InitializeTracking("debugPages", "callSetup");        
            SetBindingContext(callViewModel);
        }

        /// <inheritdoc />
        public new void Dispose()
        {
            // Dispose is hidden with new rather than overridden, and this base call is its only
            // work.
            base.Dispose();
        }
    }
}
