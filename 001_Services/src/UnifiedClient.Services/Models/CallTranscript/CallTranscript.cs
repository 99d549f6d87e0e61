/*
 * Bundles a call id with its captions and their last-modified time.
 */
namespace Selrodex.UnifiedClient.Services.Models.CallTranscript;

public readonly record struct CallTranscript(string CallId, List<CallTranscriptCaption> Captions, DateTimeOffset LastModified);
