/*
 * Wraps a file to upload with an optional knowledge collection id. UploadedFile holds the file
 * content in one of three forms chosen by the constructor used: text, a byte array or a stream.
 */
using System.IO;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class UploadedFile
    {
        /// <summary>
        /// Each constructor sets only its own content property and leaves the other two null, so
        /// readers must check which of FileContents, FileContentBytes and FileStream is set.
        /// </summary>
        public UploadedFile(string fileName, string fileContents, string fileContentType)
        {
            FileName = fileName;
            FileContents = fileContents;
            FileContentType = fileContentType;
        }
        public UploadedFile(string fileName, byte[] fileContentBytes, string fileContentType)
        {
            FileName = fileName;
            FileContentBytes = fileContentBytes;
            FileContentType = fileContentType;
        }
        /// <summary>
        /// The stream is stored as given and not read here, so its position and lifetime stay with
        /// whoever created it.
        /// </summary>
        public UploadedFile(string fileName, Stream fileStream, string fileContentType)
        {
            FileName = fileName;
            FileStream = fileStream;
            FileContentType = fileContentType;
        }

        public string FileName { get; }
        public Stream FileStream { get; }
        public string FileContents { get; }
        public byte[] FileContentBytes { get; }
        public string FileContentType { get; }
    }

    public class FileUploadMessage
    {
        /// <summary>
        /// knowledgeCollectionId is null when not given.
        /// </summary>
        public FileUploadMessage(UploadedFile file, string knowledgeCollectionId = null)
        {
            File = file;
            KnowledgeCollectionId = knowledgeCollectionId;
        }

        public UploadedFile File { get; }
        public string KnowledgeCollectionId { get; }
    }
}
