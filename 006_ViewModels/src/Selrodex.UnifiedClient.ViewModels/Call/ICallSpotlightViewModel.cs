/*
 * Contract for call spotlighting: the currently spotlighted participants, async commands that
 * start or stop the local spotlight, and commands with parameters for remote participants and
 * images.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICallSpotlightViewModel : INotifyPropertyChanged
{
    #region Properties

    List<SpotlightedParticipant> SpotlightedParticipants { get; }

    #endregion

    #region Commands

    IAsyncRelayCommand StartLocalSpotlightCommand { get; }

    IAsyncRelayCommand StopLocalSpotlightCommand { get; }

    /// <summary>
    /// The remote and image commands take RemoteSpotlightParameters as their argument; the local
    /// ones take none.
    /// </summary>
    IAsyncRelayCommand<RemoteSpotlightParameters> StartRemoteSpotlightCommand { get; }

    IAsyncRelayCommand<RemoteSpotlightParameters> StopRemoteSpotlightCommand { get; }

    IAsyncRelayCommand<RemoteSpotlightParameters> StopImageSpotlightCommand { get; }

    #endregion
}
