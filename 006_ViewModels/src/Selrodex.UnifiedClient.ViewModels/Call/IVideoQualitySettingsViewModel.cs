/*
 * Video-quality settings: outgoing video statistics, the selected media profile's name and
 * VideoSendConstraints, and a command that applies a profile named by a string.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IVideoQualitySettingsViewModel
    {
        List<OutgoingVideoMediaStats> OutgoingVideoMediaStats { get; }
        string SelectedMediaProfileName { get; }
        VideoSendConstraints SelectedMediaProfileVideoConstraints { get; }
        // ViewModel Commands
        IAsyncRelayCommand<string> ApplyMediaProfileCommand { get; }
    }
}
