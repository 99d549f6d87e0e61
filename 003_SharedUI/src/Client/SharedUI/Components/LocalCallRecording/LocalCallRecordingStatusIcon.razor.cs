/*
 * Shows a small MudIcon in the theme's error color using the shared SVG path markup. It takes no
 * parameters and reads no view model, so every render produces the same output.
 */
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public class LocalCallRecordingStatusIcon : NowComponent
    {
        private const string c_localCallRecordingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

        #region Rendering
        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIcon>(0);
            builder.AddComponentParameter(1, "Icon", c_localCallRecordingIcon);
            builder.AddComponentParameter(2, "Size", Size.Small);
            builder.AddComponentParameter(3, "Color", Color.Error);
            builder.CloseComponent();
        }
        #endregion

        #region Component Lifecycle Methods
        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            // Unlike the sibling components, it binds no view model and implements no IDisposable.
            InitializeTracking("localCallRecording", "statusIcon");
        }
        #endregion
    }
}
