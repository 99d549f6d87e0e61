/*
 * Contract for continuous speech translation from one microphone. Starting it takes a microphone
 * id, a recognition language and a target language, which the nullable properties then reflect. It
 * can be stopped and closed, and interim results, final results and cancellations arrive as
 * events.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ISpeechTranslationRecognizer
{
    bool IsActive { get; }
    string? MicrophoneId { get; }
    string? RecognitionLanguage { get; }
    string? TargetLanguage { get; }

    event EventHandler IsActiveChanged;
    event EventHandler<TranslationRecognitionEventArgs> RecognizingSpeech;
    event EventHandler<TranslationRecognitionEventArgs> RecognizedSpeech;
    event EventHandler<TranslationCancellationEventArgs> TranslationCancelled;
    
    Task StartContinuousRecognitionAsync(string microphoneId, string recognitionLanguage, string targetLanguage);
    
    Task StopContinuousRecognitionAsync();
    
    Task CloseAsync();
}
