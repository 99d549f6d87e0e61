using Selrodex.UnifiedClient.SharedUI.DebugComponents;
using Selrodex.UnifiedClient.ViewModels.Settings;

namespace Selrodex.UnifiedClient.SharedUI.DebugPages
{
    /// <summary>
    /// A page for viewing custom app settings.
    /// </summary>
    public partial class CustomAppSettings
    {
        /// <inheritdoc />
        protected override void OnInitialized()
        {
            InitializeTracking("debugPages", "customAppSettings");
        }
    }
}
