/*
 * Declares a target collection id and an async upload of UploadedFile images.
 */
using System.ComponentModel;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IUploadImageViewModel : IViewModelBase, INotifyPropertyChanged
{
    string? KnowledgeCollectionId { get; set; }
    Task UploadImagesAsync(List<UploadedFile> images);
}
