/*
 * Immutable record of custom caption state: active, enabled and recognizer flags, plus the local
 * spoken language and the languages supported for it.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Call;

#pragma warning disable SA1313
public record CustomClosedCaptionsInfo(
    bool IsActive,
    bool IsEnabled,
    bool IsRecognizerActive,
    string LocalSpokenLanguage,
    IReadOnlyCollection<string> SupportedLocalSpokenLanguages);
#pragma warning restore SA1313
