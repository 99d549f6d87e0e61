using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.CallTranscript
{
    /// <summary>
    /// A collection of captions attributed to a particular speaker. Text list indicates there may be multiple captions attributed to the same speaker or participant.
    /// </summary>
    public readonly record struct CallTranscriptCaption(DateTime Timestamp, string DisplayName, string SpeakerId, List<string> Text)
    {
    }
}
