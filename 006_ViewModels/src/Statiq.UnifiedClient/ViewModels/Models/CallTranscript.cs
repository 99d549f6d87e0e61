/*
 * Wraps a call transcript's caption list in a read-only value type, though the list itself can
 * still change.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Chat;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels.Models.CallTranscript
{
    public readonly record struct CallTranscript(List<CallTranscriptCaption> Captions);
}
