/*
 * Image preview with notifications typed by KnowledgeCollectionNotificationCodeDM: preview and
 * image URLs, an in-call flag, an upload event, an async feature query, and GetImageInfo returning
 * a named four-string tuple.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Image
{
    public interface IImagePreviewViewModel : IViewModelBase<KnowledgeCollectionNotificationCodeDM>
    {
        string PreviewUrl { get; }

        string ImageUrl { get; }

        bool IsInCall { get; }

        event EventHandler<UploadCompletedEventArgs>? UploadCompletedChanged;

        Task<bool> GetImageViewerFeatureEnabledAsync();

        (string collectionId, string id, string url, string driveId) GetImageInfo();

        IAsyncRelayCommand<SpotlightProgress> SpotlightImageCommand { get; }
    }
}
