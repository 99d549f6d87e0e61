/*
 * Turns image bytes into a sorted CVAnalysis by shrinking oversized images, sending them to the
 * configured vision endpoint and merging the OCR, image-analysis and barcode results it returns.
 * It also listens on the messenger. A capture flagged for vision analysis is fetched from the
 * image cache and analysed. The result is then either forwarded in a Completed message along with
 * the capture's collection id, or kept in the observable Analysis property. Analysis,
 * ImageReference and ImageKnowledgeItem form shared state that later analysis messages fill in or
 * clear, matched against the stored image reference id.
 */
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Helpers;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services.Services.AI
{
    public partial class ComputerVisionService : ServiceBase<ComputerVisionNotificationCode>, IComputerVisionService,
        IRecipient<ImageCaptureMessage>, IRecipient<CVAnalysisMessage>
    {
        /// <summary>
        /// Images larger than this many bytes are resized before upload; smaller ones are sent
        /// unchanged.
        /// </summary>
        private const int MaxImageSizeForCVAnalysis = 512000; //512KB
        /// <summary>
        /// Width and height limits passed to the resize helper together with ScaleType.ScaleDown.
        /// </summary>
        private const int MaxImageDimensionForCVAnalysis = 2048;//2048 pixels
        private const int EncodingQaulityForCVAnalysis = 90;

        readonly IComputerVisionWebProvider _cvWebProvider;
        readonly IImageCacheService _imageCacheService;

        /// <summary>
        /// Set only for captures without a collection id, or from a CVAnalysisMessage; the
        /// generated Analysis property raises change notifications.
        /// </summary>
        [ObservableProperty] private CVAnalysis? _analysis = null;
        /// <summary>
        /// Holds the reference sent on with a Completed message, so that a later ImageItemCreated
        /// message can be matched to it by id.
        /// </summary>
        [ObservableProperty] private JSImageReference? _imageReference = null;
        [ObservableProperty] private ImageKnowledgeItem? _imageKnowledgeItem = null;

        public ComputerVisionService(IBaseServices baseServices, IComputerVisionWebProvider cvWebProvider, IImageCacheService imageCacheService) : base(baseServices)
        {
            _cvWebProvider = cvWebProvider;
            _imageCacheService = imageCacheService;
            // Registers every IRecipient interface this class implements, so both Receive
            // overloads start getting messages as soon as the service is constructed.
            MessengerService.RegisterAll(this);
        }

        /// <summary>
        /// Vision counts as available whenever a non-empty Url is configured; GetVisionResultsAsync
        /// checks the same setting before any request.
        /// </summary>
        public bool CVEnabled => !string.IsNullOrEmpty(SettingsProvider.ComputerVisionServiceSettings.Url);

        public async Task<VisionResults?> GetVisionResultsAsync(byte[] imageData, CancellationToken ct)
        {
            // When the guard on the configured Url does not pass, null is returned before any
            // request and no error notification is raised.
            if (!Helpers.Try(() => Guard.IsNotEmpty(SettingsProvider.ComputerVisionServiceSettings.Url ?? string.Empty, "SettingsProvider.ComputerVisionServiceSettings.Url ?? string.Empty")))
                return null;

            try
            {
                return await _cvWebProvider.GetVisionResultsAsync(SettingsProvider.ComputerVisionServiceSettings.Url ?? string.Empty, imageData, ct);
            }
            catch (Exception ex)
            {
                // Any provider failure, cancellation included, is reported once and mapped to
                // null, so callers only need a null check.
                NotificationHelper.RaiseError(ComputerVisionNotificationCode.ErrorGettingVisionResults);
                Console.WriteLine("GetVisionResultsAsync exception: " + ex.Message);
                return null;
            }
        }

        public async Task<CVAnalysis?> AnalyseImageReferenceAsync(JSImageReference jsImageReference, CancellationToken ct)
        {
            try
            {
                // Failures in the cache lookup, as well as anything thrown during analysis, land
                // in the catch below and yield null with only a console message.
                var bytes = await _imageCacheService.GetImageBytesAsync(jsImageReference.Id);

                return await AnalyseImageDataAsync(bytes, ct);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ScanImageUrlAsync exception: " + ex.Message);
                return null;
            }
        }

        public async Task<CVAnalysis?> AnalyseImageDataAsync(byte[] imageData, CancellationToken ct, bool update = false)
        {
            // An empty array is rejected up front with InvalidImageData rather than being sent for
            // analysis.
            if (imageData.Length == 0)
            {
                NotificationHelper.RaiseError(ComputerVisionNotificationCode.InvalidImageData);
                return null;
            }

            try
            {
                // For example, a 600000-byte image exceeds 512000 and is re-encoded at quality 90
                // within 2048 by 2048, while a 400000-byte one is sent as is. A resize failure is
                // reported as invalid image data.
                if (imageData.Length > MaxImageSizeForCVAnalysis)
                {
                    imageData = Helpers.ResizeImageData(imageData, MaxImageDimensionForCVAnalysis, MaxImageDimensionForCVAnalysis, EncodingQaulityForCVAnalysis, ScaleType.ScaleDown);
                }
            }
            catch (Exception ex)
            {
                NotificationHelper.RaiseError(ComputerVisionNotificationCode.InvalidImageData);
                Console.WriteLine("AnalyseImageDataAsync exception: " + ex.Message);
                return null;
            }

            Console.WriteLine("Starting CV analysis for {0}KB image.", imageData.Length / 1024);
            var visionVesults = await GetVisionResultsAsync(imageData, ct);
            // Both a null response and a response missing all three result groups mean nothing was
            // found.
            if (visionVesults == null || (visionVesults.OcrResults == null && visionVesults.AnalyzeResults == null && visionVesults.BarcodeResults == null))
                return null; // couldn't find any analysis

            var analysis = new CVAnalysis();
            // Missing groups are replaced by empty result objects, so each Add call always
            // receives an instance.
            analysis.AddOcrProperties(visionVesults.OcrResults ?? new OcrResults());
            analysis.AddAnalyzeProperties(visionVesults.AnalyzeResults ?? new AnalyzeResults());
            analysis.AddBarcodeProperties(visionVesults.BarcodeResults ?? new BarcodeResults());
            //matching the sort order on the backend
            analysis.Sort();

            return analysis;
        }

        public void ClearAnalysis()
        {
            // Resets all three shared properties, and each one raises its own change notification.
            Analysis = null;
            ImageKnowledgeItem = null;
            ImageReference = null;
        }

        public async void Receive(ImageCaptureMessage message)
        {
            // Only captures tagged for vision analysis that carry an image reference are handled;
            // all other capture messages are ignored.
            if (message.Type == ImageCaptureMessageType.ImageCapturedForCV
                && message.JSImageReference != null)
            {
                // Clearing first keeps the previous result from showing while the new image is
                // being analysed.
                ClearAnalysis();
                var analysis = await AnalyseImageReferenceAsync(message.JSImageReference, CancellationToken.None);
                if (analysis != null)
                {
                    // With a collection id, the result is handed on in a Completed message and
                    // only the reference is kept. Analysis stays empty until an ImageItemCreated
                    // message with the same id arrives.
                    if (message.KnowledgeCollectionId != null)
                    {
                        MessengerService.Send(new CVImageMessage(
                                              CVImageMessageType.Completed,
                                              message.JSImageReference,
                                              analysis,
                                              message.KnowledgeCollectionId,
                                              message.Location));
                        ImageReference = message.JSImageReference;
                    }
                    else
                    {
                        // Without a collection id, the result is exposed directly.
                        Analysis = analysis;
                    }
                }
            }
        }

        public async void Receive(CVAnalysisMessage message)
        {
            if (message.Type == CVAnalysisMessageType.Available)
            {
                Analysis = message.Analysis;ImageKnowledgeItem = message.Image;
            }
            else if (message.Type == CVAnalysisMessageType.ImageItemCreated)
            {
                // Results for other images are ignored, and a null id never matches even when
                // ImageReference is also null.
                if (message.ImageReferenceId != null && message.ImageReferenceId == ImageReference?.Id) 
                {
                    Analysis = message.Analysis;
                    ImageKnowledgeItem = message.Image;
                }
            }
            else if (message.Type == CVAnalysisMessageType.Cleared)
            {
                ClearAnalysis();
            }

            await Task.CompletedTask;
        }
    }
}
