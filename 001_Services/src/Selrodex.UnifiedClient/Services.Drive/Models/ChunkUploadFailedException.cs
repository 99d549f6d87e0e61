/*
 * Exception for a failed chunk upload, with the three usual Exception constructor forms.
 */
namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class ChunkUploadFailedException : Exception
{
    public ChunkUploadFailedException()
    {
    }

    public ChunkUploadFailedException(string message) : base(message)
    {
    }

    public ChunkUploadFailedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
