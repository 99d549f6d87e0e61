/*
 * Mirrors whether the audio service is initialized and passes play and stop requests through to
 * it. A one-way binding made in the constructor keeps AudioServiceInitialized in step with the
 * service's IsInitialized. InitializeAudioAsync reads that mirrored flag to avoid initializing
 * again.
 */
namespace Selrodex.UnifiedClient.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Utility.Extensions;

public partial class AudioManagerViewModel : ViewModelBase, IAudioManagerViewModel
{
    /// <summary>
    /// The toolkit generates the observable AudioServiceInitialized property from this field.
    /// </summary>
    [ObservableProperty]
    private bool audioServiceInitialized;
    private readonly IAudioService audioService;

    public AudioManagerViewModel(IAudioService audioService)
    {
        this.audioService = audioService;

        // One-way, so the service drives this flag and the view model never writes back.
        this.Bind(vm => vm.AudioServiceInitialized, this.audioService, s => s.IsInitialized, BindingMode.OneWay);
    }

    /// <summary>
    /// Initialize audio manager view model
    /// </summary>
    public async Task InitializeAudioAsync()
    {
        // Relies on the bound flag, so initialization is skipped once the service reports
        // IsInitialized.
        if (!AudioServiceInitialized)
        {
            await this.audioService.InitializeAsync();
        }
    }

    /// <summary>
    /// Play audio
    /// </summary>
    /// <param name="audioParameters">Audio parameters specifying source and loop</param>
    public async Task PlayAudioAsync(PlayAudioParameters audioParameters)
    {
        // Unpacks the record so callers pass a single parameter object.
        await this.audioService.PlayAudioAsync(audioParameters.source, audioParameters.loop);
    }

    /// <summary>
    /// Stop Audio
    /// </summary>
    public async Task StopAudioAsync()
    {
        await this.audioService.StopAudioAsync();
    }
}

/// <summary>
/// loop defaults to false when omitted.
/// </summary>
public record PlayAudioParameters(string source, bool loop = false);
