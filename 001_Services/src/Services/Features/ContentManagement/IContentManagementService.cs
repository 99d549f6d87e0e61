/*
 * Service contract for uploading images, videos and files, renaming and deleting items, and
 * reading file info. Upload progress is reported through the UploadProgress event and the
 * TotalUploads count, and other changes through INotifyPropertyChanged.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Services.Graph;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IContentManagementService : IServiceBase, INotifyPropertyChanged
{
    event EventHandler<UploadFileProgress> UploadProgress;

    int TotalUploads { get; }

    /// <summary>
    /// Only the file name and image reference or URL are required; path defaults to "Images",
    /// blobUrl to empty, and the rest to null.
    /// </summary>
    Task UploadImageAsync(
        string fileName,
        string imageReferenceOrUrl,
        string path = "Images",
        string blobUrl = "",
        object context = null,
        CVAnalysis analysis = null,
        GeoCoordinate location = null,
        GraphUploadSession uploadSession = null);

    Task UploadVideoAsync(string fileName, string path, object context, GraphUploadSession uploadSession = null);

    /// <summary>
    /// Takes content both as a byte array and as a stream; context and upload session are optional
    /// and default to null.
    /// </summary>
    Task UploadFileAsync(byte[] fileContent, Stream fileStream, string fileName, string path,
        object context = null, GraphUploadSession uploadSession = null);

    Task RenameFileAsync(string id, string newName, object context);

    Task DeleteSharePointKnowledgeItemAsync(string itemDriveId, KnowledgeCollectionContext context,
        bool bypassDeletingFromSharePoint = false);

    ContentManagementFileInfo RequestFileInfo(string id, string itemDriveId);
}
