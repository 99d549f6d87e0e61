using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAudioManagerViewModel : IViewModelBase
{
    /// <summary>
    /// Indicates whether the audio service has been initialized.
    /// </summary>
    bool AudioServiceInitialized { get; }

    /// <summary>
    /// Initializes the audio service.
    /// </summary>
    Task InitializeAudioAsync();

    /// <summary>
    /// Plays the audio with the specified parameters.
    /// </summary>
    /// <param name="audioParameters">Parameters for playing audio.</param>
    Task PlayAudioAsync(PlayAudioParameters audioParameters);

    /// <summary>
    /// Stops the audio.
    /// </summary>
    Task StopAudioAsync();
}
