using System;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public record ClosedCaptionsReceivedInfo
{
    /// <summary>
    /// Gets the display name here will be the Display Name configured in AD or Display Name chosen in Unified Client Settings.
    /// </summary>
    public required string DisplayName { get; init; }

    /// <summary>
    /// Gets a value indicating the captions are in the language chosen for the call or not.
    /// </summary>
    public required bool IsInCaptionLanguage { get; init; }

    /// <summary>
    /// Gets a value indicating translated to a language different from caption language use translation service.
    /// </summary>
    public required bool IsTextTranslation { get; init; }

    /// <summary>
    /// Gets the language of the participant who generated the captions locale language.
    /// </summary>
    public required string Language { get; init; }

    /// <summary>
    /// Gets the Azure Comm AppId of the participant who generated the captions.
    /// </summary>
    public required string ParticipantId { get; init; }

    /// <summary>
    /// Gets the Result kind that generated this text.
    /// </summary>
    public required CaptionResultType ResultType { get; init; }

    /// <summary>
    /// Gets the Captions source indicating what service generated this caption, such as ASR, CLM, or Translator.
    /// </summary>
    public required CaptionSource Source { get; init; }

    /// <summary>
    /// Gets the text of the captions transcription translation depends on Caption language and Locale language.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// Gets the date time caption was sent in UTC time format.
    /// </summary>
    public required DateTime Timestamp { get; init; }
}
