/*
 * Contract to enable custom captions for one local spoken language, chosen from a dictionary of
 * supported languages, and to disable them. Caption activity and recognizer activity each have
 * their own event.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ICustomClosedCaptions
{
    bool IsActive { get; }
    bool IsEnabled { get; }
    bool IsRecognizerActive { get; }

    string? LocalSpokenLanguage { get; }
    IReadOnlyDictionary<string, string> SupportedLocalSpokenLanguages { get; }

    event EventHandler IsActiveChanged;
    event EventHandler IsRecognizerActiveChanged;

    Task<bool> EnableAsync(string localSpokenLanguage);
    Task DisableAsync();
}
