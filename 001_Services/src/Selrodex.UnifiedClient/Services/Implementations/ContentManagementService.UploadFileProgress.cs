/*
 * Holds mutable progress state for one upload: a Guid assigned per instance, FileUrl and
 * UploadedUrl, byte counters, a queue position and an untyped Context object.
 */
namespace Selrodex.UnifiedClient.Services;

public class UploadFileProgress
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string FileUrl { get; set; } = string.Empty;

    public string UploadedUrl { get; set; } = string.Empty;

    public long BytesUploaded { get; set; }

    public long BytesTotal { get; set; }

    public int QueuePosition { get; set; }

    public object? Context { get; set; }
}
