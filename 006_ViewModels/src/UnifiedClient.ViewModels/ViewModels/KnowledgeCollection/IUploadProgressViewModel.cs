/*
 * Declares upload progress, all read-only: total, local and remote counts, the current image's
 * URL, progress and queue position, and the remote uploader's name.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IUploadProgressViewModel : IViewModelBase, INotifyPropertyChanged
{
    public int TotalUploads { get; }
    public int TotalLocalUploads { get; }
    public int TotalRemoteUploads { get; }
    public string? CurrentImageUrl { get; }
    public int CurrentImageProgress { get; }
    public int CurrentQueuePosition { get; }
    public string RemoteUploadUserName { get; }

}
