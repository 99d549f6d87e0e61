/*
 * Document viewer: async commands that update a SharePoint URL from UpdateSharePointUrlParams or a
 * blob URL from a string, a synchronous reset, a download command, and read-only URLs and drive
 * id.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{

    public interface IDocumentViewerViewModel : IViewModelBase, INotifyPropertyChanged
    {
        IAsyncRelayCommand<UpdateSharePointUrlParams> UpdateSharePointUrlCommand { get; }
        IAsyncRelayCommand<string> UpdateBlobStorageUrlCommand { get; }
        IRelayCommand ResetCommand { get; }
        IAsyncRelayCommand TriggerBrowserDownloadCommand { get; }
        string ViewerUrl { get; }
        string AccessUrl { get; }
        string DriveId { get; }
    }
}
