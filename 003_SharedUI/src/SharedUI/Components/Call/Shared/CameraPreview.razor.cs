/*
 * Shows a hidden spinner and a paper 184px high that holds a video tile bound to the camera
 * preview view model's PreviewViewModel. The ShowCameraPreview parameter starts or stops the
 * preview each time parameters are set. Async disposal closes the view model before the base
 * cleanup.
 */
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    public class CameraPreview : NowComponent, IAsyncDisposable
    {
        [Inject]
        private ICameraPreviewViewModel cameraPreviewViewModel { get; set; }

        [Parameter]
        public bool ShowCameraPreview { get; set; } = false;

        [Parameter]
        public bool UseTopMargin { get; set; } = true;

        /// <summary>
        /// Gives mt-2 when UseTopMargin is true, its default, and mt-0 when it is false.
        /// </summary>
        private string _cameraPreviewClass => UseTopMargin ? "mt-2" : "mt-0";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<HiddenSpinner>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n\r\n");
            __builder.OpenComponent<MudPaper>(2);
            __builder.AddComponentParameter(3, "Class", _cameraPreviewClass);
            __builder.AddComponentParameter(4, "Style", "height: 184px; border-radius: 8px");
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
            {
                __builder2.OpenComponent<VideoTile>(6);
                __builder2.AddComponentParameter(7, "VideoStreamViewModel", cameraPreviewViewModel.PreviewViewModel);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", "shared", "cameraPreview");
            SetBindingContext(cameraPreviewViewModel);
        }

        /// <summary>
        /// Runs on every parameter update. Starting is skipped once PreviewViewModel exists, so
        /// repeated true values do not start the preview twice. A false value calls Stop every
        /// time, even when nothing was started.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (ShowCameraPreview)
            {
                if (cameraPreviewViewModel.PreviewViewModel == null)
                {
                    await cameraPreviewViewModel.StartCameraPreviewAsync();
                }
            }
            else
            {
                await cameraPreviewViewModel.StopCameraPreviewAsync();
            }
        }

        /// <summary>
        /// Closes the view model first and then runs the synchronous Dispose.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await cameraPreviewViewModel.CloseAsync();
            Dispose();
        }
    }
}
