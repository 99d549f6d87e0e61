using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph
{
    public interface IGraphDriveWebProvider
    {
        public const string APIName = "GRAPH_DRIVE_REST_API";

        Task<byte[]> GetThumbnailAsync(string id, CancellationToken cancellationToken);
        Task<string> GetUrlAsync(string id, CancellationToken cancellationToken);
        Task<string> GetDriveIdByDocumentLibraryUrlAsync(Uri url);
        Task<string> GetDownloadUrlFromSharepointDocumentUrl(Uri url);
        Task<string> GetDownloadUrlFromDriveId(string id, bool tryApplicationTokenOnFailure);
        Task<string> GetDocumentLibraryUrlByDriveIdAsync(string driveId);

        /// <summary>
        /// Upload a file asynchronously to a specified drive using large-file upload.
        /// </summary>
        /// <param name="fileName">The name of the file to be uploaded.</param>
        /// <param name="path">The path where the file will be placed in the drive.</param>
        /// <param name="fileBytes">The file's contents as a byte array.</param>
        /// <param name="fileStream">The file's contents as a stream. Note: Neither 'fileStream' nor 'fileBytes' can be null</param>
        /// <param name="progressHandler">An IProgress instance used to report upload progress.</param>
        /// <param name="precreatedSession">An existing, initialized upload session that has not been started.</param>
        /// <returns>A Task that represents the asynchronous upload operation, containing a GraphUploadResult object.</returns>
        Task<GraphUploadResult> UploadLargeFileAsync(string fileName, string path, byte[] fileBytes, Stream fileStream, 
            IProgress<long> progressHandler, GraphUploadSession precreatedSession = null);

        /// <summary>
        /// Upload a file asynchronously to a specified drive using large-file upload.<br />
        /// This overload enumerates the provided async enumerable for chunk data instead of the consumer handling an enumerable directly.  This enables performing
        /// asynchronous operations to get each  chunk of data like getting pages of file data from a remote source like a database.
        /// </summary>
        /// <param name="fileName">The name of the file to be uploaded.</param>
        /// <param name="path">The path where the file will be placed in the drive.</param>
        /// <param name="enumerable">An async enumerable that provides the file's contents as a sequence of bytes.</param>
        /// <param name="totalBytes">The total number of bytes in the file to be uploaded.</param>
        /// <param name="progressHandler">An IProgress instance used to report upload progress.</param>
        /// <param name="precreatedSession">An existing, initialized upload session that has not been started.</param>
        /// <returns>A Task that represents the asynchronous upload operation, containing a GraphUploadResult object.</returns>
        Task<GraphUploadResult> UploadLargeFileAsync(string fileName, string path, IAsyncEnumerable<byte[]> enumerable,
            long totalBytes, IProgress<long> progressHandler, GraphUploadSession precreatedSession = null);

        Task<GraphUpdateResult> RenameFileAsync(string id, string newName, bool tryApplicationTokenOnFailure, CancellationToken cancellationToken);
        Task<GraphDeleteResult> DeleteFileAsync(string id, bool tryApplicationTokenOnFailure, CancellationToken cancellationToken);
        Task<GraphDriveSearchResult> SearchFilesAsync(string searchTerm, int pageSize, string nextPageRequestUrl, CancellationToken cancellationToken);
        Task<GraphFileInfoResult> GetFileInfoFromDriveIdAsync(string id, bool tryApplicationTokenOnFailure, CancellationToken cancellationToken);
    }
}
