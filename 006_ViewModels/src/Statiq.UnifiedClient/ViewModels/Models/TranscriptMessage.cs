/*
 * Describes one transcript caption: its timestamp, speaker name, text as a list of strings, and an
 * optional contact.
 */
using Selrodex.UnifiedClient.Services.Models.Chat;
using System;

namespace Selrodex.UnifiedClient.ViewModels.Models.CallTranscript
{
    public readonly record struct CallTranscriptCaption(DateTime Timestamp, string DisplayName, List<string> Text, ContactDM? Contact);
}
