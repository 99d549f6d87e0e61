/*
 * Declares a video viewer view model with a settable collection id and read-only names, embed URL
 * and drive id. InitializeAsync takes a collection id, a recording id and a call-recording flag,
 * and an async command triggers a browser download.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IVideoViewerViewModel : IViewModelBase, INotifyPropertyChanged
{
    string CollectionId { get; set; }

    string CollectionName { get; }

    string VideoRecordingEmbedUrl { get; }

    string VideoRecordingName { get; }

    string VideoRecordingDriveId { get; }

    Task InitializeAsync(string collectionId, string recordingId, bool isCallRecording);

    IAsyncRelayCommand TriggerBrowserDownloadCommand { get; }
}
