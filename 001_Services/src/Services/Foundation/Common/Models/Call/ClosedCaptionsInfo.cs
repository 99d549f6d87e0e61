/*
 * Immutable record holding caption state: the caption and spoken languages, a kind string,
 * activity and translation flags, and the supported languages for each.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Call;

#pragma warning disable SA1313
public record ClosedCaptionsInfo(
    string CaptionLanguage,
    string SpokenLanguage,
    string Kind,
    bool IsActive,
    bool IsTranslationActive,
    IReadOnlyCollection<string> SupportedCaptionLanguages,
    IReadOnlyCollection<string> SupportedSpokenLanguages);
#pragma warning restore SA1313
