using System.ComponentModel;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Plays sounds such as the ring tone.</summary>
public interface IAudioService : INotifyPropertyChanged
{
    bool IsInitialized { get; }

    Task InitializeAsync();

    Task PlayAudioAsync(string src, bool loop = false);

    Task StopAudioAsync();
}
