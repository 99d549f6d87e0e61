/*
 * Image-viewer contract with notifications typed by ImageViewerNotificationCodeDM. It holds
 * collection and image state and flags for call, saving and analysis. Navigation checks pair with
 * GetNextImage and GetPreviousImage. Async capture and analysis take a JavaScript image reference
 * plus an annotation canvas view model.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.ViewModels.Image
{
    public interface IImageViewerViewModel : IViewModelBase<ImageViewerNotificationCodeDM>
    {
        public string CollectionId { get; set; }

        public string CollectionName { get; set; }

        public ImageKnowledgeItemDM Image { get; }

        public string ImageUrl { get; }

        public bool HaveImage { get; }

        public IAnnotationRenderer? AnnotationRenderer { get; set; }

        public bool IsCallActive { get; }

        public bool IsSaving { get; }

        public bool IsAnalyzing { get; }

        public bool CanGetNextImage { get; }

        public bool CanGetPreviousImage { get; }

        public bool CanRenameImage { get; }

        public bool CVEnabled { get; }
        public IAsyncRelayCommand TriggerBrowserDownloadCommand { get; }
        /// <summary>
        /// Initialize takes both a collection and an image id, while InitializeLoadingImage takes
        /// only the collection id.
        /// </summary>
        void Initialize(string collectionId, string imageId);
        public void InitializeLoadingImage(string collectionId);

        public void GetNextImage();

        public void GetPreviousImage();

        /// <summary>
        /// The two bool flags are chosen per call; AnalyzeImageAsync below takes an explicit
        /// imageId instead.
        /// </summary>
        Task CaptureImageAsync(IJSObjectReference image, IAnnotationCanvasViewModel annotationViewModel, bool forCV, bool displaySavedImage);

        Task AnalyzeImageAsync(IJSObjectReference image, IAnnotationCanvasViewModel annotationViewModel, string imageId);

        IAsyncRelayCommand<string> RenameImageCommand { get; }

        IAsyncRelayCommand<SpotlightProgress> SpotlightImageCommand { get; }

        Task UpdateActiveCallInfoAsync();
    }
}
