/*
 * Shows a short-lived preview of an uploaded image and lets the user open or spotlight it. When
 * the view model reports a finished upload, the handler stores the preview URL, shows the preview
 * and starts a one-shot timer that hides it again after five seconds. Opening uses the in-app
 * viewer dialog when the view model reports that feature as enabled, and otherwise the browser.
 * Spotlighting goes to the call page if needed. Each path that completes hides the preview.
 * Handlers attached in OnInitialized are detached in Dispose, and item-updated notifications
 * trigger a re-render.
 */
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels.Image;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Timers;
using Timer = System.Timers.Timer;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.Image
{
    public partial class ImagePreview : NowComponent, IDisposable
    {
        private bool _showPreview;
        private string _previewUrl = string.Empty;

        private const int ImagePreviewPeriodMs = 5000;// set to image preview visible for 5 seconds 

        private const string SpotlightIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M16,9V4l1,0c0.55,0,1-0.45,1-1v0c0-0.55-0.45-1-1-1H7C6.45,2,6,2.45,6,3v0 c0,0.55,0.45,1,1,1l1,0v5c0,1.66-1.34,3-3,3h0v2h5.97v7l1,1l1-1v-7H19v-2h0C17.34,12,16,10.66,16,9z\" fill-rule=\"evenodd\"/></g>";
        private const string OpenIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";

        #region Injections
        [Inject]
        private NavigationManager navManager { get; set; }

        [Inject]
        private IBrowser browser { get; set; }

        [Inject]
        private IDialogService dialog { get; set; }

        [Inject]
        private IImagePreviewViewModel imagePreviewViewModel { get; set; }
        #endregion

        protected override void OnInitialized()
        {
            InitializeTracking("image", ["preview"]);
            SetBindingContext(imagePreviewViewModel);
            // These subscriptions must be removed in Dispose so the view model stops calling into
            // a component that has been torn down.
            imagePreviewViewModel.UploadCompletedChanged += UploadCompletedEventHandler;
            imagePreviewViewModel.NotificationRaised += HandleImageUpdated;
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose; it detaches both handlers before
        /// delegating to base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            imagePreviewViewModel.UploadCompletedChanged -= UploadCompletedEventHandler;
            imagePreviewViewModel.NotificationRaised -= HandleImageUpdated;
            base.Dispose();
        }

        private void UploadCompletedEventHandler(object sender, UploadCompletedEventArgs e)
        {
            _previewUrl = e.PreviewUrl;
            _showPreview = true;

            // With AutoReset false, Elapsed fires once, 5000 ms after this line, and Enabled true
            // starts the countdown immediately; each completed upload creates its own timer.
            Timer hideTimer = new(ImagePreviewPeriodMs) { AutoReset = false, Enabled = true };

            hideTimer.Elapsed += (object obj, ElapsedEventArgs a) =>
            {
                // Elapsed is raised on a thread-pool thread, not the render thread, so the
                // re-render is requested through InvokeStateHasChanged.
                _showPreview = false;
                InvokeStateHasChanged();
            };

            InvokeStateHasChanged();
        }

        private void Hide()
        {
            _showPreview = false;
            InvokeStateHasChanged();
        }

        private void HandleImageUpdated(NotificationArgs<KnowledgeCollectionNotificationCodeDM, object> args)
        {
            // Only ItemUpdated causes a re-render; every other notification code is ignored.
            if (args.Code == KnowledgeCollectionNotificationCodeDM.ItemUpdated)
            {
                StateHasChanged();
            }
        }

        private async Task OpenImageAsync()
        {
            // The viewer flag is checked first; the browser fallback runs only when ImageUrl is
            // non-empty, and otherwise the click does nothing.
            if (await imagePreviewViewModel.GetImageViewerFeatureEnabledAsync())
            {
                await OpenImageInImageViewerAsync();
            }
            else if (!string.IsNullOrEmpty(imagePreviewViewModel.ImageUrl))
            {
                await OpenImageInBrowserAsync();
            }
        }

        private async Task OpenImageInImageViewerAsync()
        {
            (string fileName, string fileUrl, _, _) = imagePreviewViewModel.GetImageInfo();

            // Only the file name and URL from GetImageInfo are used; the preview is hidden after
            // ShowAsync completes.
            await ImageViewerDialog.ShowAsync(dialog, fileName, fileUrl, true);
            Hide();
        }

        private async Task OpenImageInBrowserAsync()
        {
            await browser.OpenAsync(imagePreviewViewModel.ImageUrl);
            Hide();
        }

        private async Task SpotlightImageAsync()
        {
            SpotlightProgress progress = new();

            await imagePreviewViewModel.SpotlightImageCommand.ExecuteAsync(progress);

            // The command reports its outcome through the progress object; if it is not
            // spotlighted, the preview stays visible and no navigation happens.
            if (progress.IsSpotlighted)
            {

                if (!navManager.IsOnPage("/call"))
                {
                    // With forceLoad false and replace false, this is an in-app navigation that
                    // adds a history entry.
                    navManager.NavigateTo("/call", false, false);
                }

                Hide();
            }
        }
    }
}
