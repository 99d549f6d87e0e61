using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// The flashlight view model
/// </summary>
/// <seealso cref="IFlashlightViewModel" />
public partial class FlashlightViewModel : ViewModelBase<CallNotificationCodeDM>, IFlashlightViewModel
{
    #region Fields

    private readonly ICallService _callService;

    #endregion

    #region Constructor

    public FlashlightViewModel(ICallService callService)
    {
        _callService = callService;
        ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), FlashlightCommandsNotifyCanExecuteChanged);
        ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.CallState), FlashlightCommandsNotifyCanExecuteChanged);
        ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), FlashlightCommandsNotifyCanExecuteChanged);
        ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.LocalVideoStreamInfo), FlashlightCommandsNotifyCanExecuteChanged);
        ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.FlashlightEnabledStates), FlashlightCommandsNotifyCanExecuteChanged);
        ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.ParticipantControlCapabilities), FlashlightCommandsNotifyCanExecuteChanged);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Starts the local flashlight.
    /// </summary>
    [RelayCommand(CanExecute = "CanStartFlashlight")]
    public async Task StartFlashlightAsync()
    {
        await _callService.StartFlashlightAsync();
    }

    /// <summary>
    /// Stops the local flashlight.
    /// </summary>
    [RelayCommand(CanExecute = "CanStopFlashlight")]
    public async Task StopFlashlightAsync()
    {
        await _callService.StopFlashlightAsync();
    }

    /// <summary>
    /// Starts the flashlight of the specified remote participant.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    [RelayCommand(CanExecute = "CanStartRemoteParticipantFlashlight")]
    public async Task StartRemoteParticipantFlashlightAsync(string userId)
    {
        await _callService.EnableRemoteParticipantFlashlightAsync(userId);
    }

    /// <summary>
    /// Stops the flashlight of the specified remote participant.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    [RelayCommand(CanExecute = "CanStopRemoteParticipantFlashlight")]
    public async Task StopRemoteParticipantFlashlightAsync(string userId)
    {
        await _callService.DisableRemoteParticipantFlashlightAsync(userId);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets a value indicating whether [indicates if flashlight is supported for user].
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns>
    ///   <c>true</c> if flashlight is supported; otherwise, <c>false</c>.
    /// </returns>
    public bool GetIsFlashlightSupportedForUser(string userId)
    {
        return this._callService.FlashlightEnabledStates.Any(p => p.ParticipantId == userId && p.IsSupported);
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Determines whether this instance [can perform call operation].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance [can perform call operation]; otherwise, <c>false</c>.
    /// </returns>
    private bool CanPerformCallOperation()
    {
        return this._callService.IsCallActive &&
            this._callService.CallState != CallState.Disconnected &&
            !string.IsNullOrEmpty(this._callService.ActiveCallInfo.CallId);
    }

    /// <summary>
    /// Determines whether this instance [can start flashlight].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance [can start flashlight]; otherwise, <c>false</c>.
    /// </returns>
    private bool CanStartFlashlight()
    {
        return CanPerformCallOperation() &&
            this._callService.LocalVideoStreamInfo.IsFlashlightSupported &&
            !this._callService.LocalVideoStreamInfo.IsFlashlightEnabled;
    }

    /// <summary>
    /// Determines whether this instance [can stop flashlight].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance [can stop flashlight]; otherwise, <c>false</c>.
    /// </returns>
    private bool CanStopFlashlight()
    {
        return CanPerformCallOperation() &&
            this._callService.LocalVideoStreamInfo.IsFlashlightSupported &&
            this._callService.LocalVideoStreamInfo.IsFlashlightEnabled;
    }

    /// <summary>
    /// Determines whether this instance [can start remote participant flashlight] the specified user identifier.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns>
    ///   <c>true</c> if this instance [can start remote participant flashlight] the specified user identifier; otherwise, <c>false</c>.
    /// </returns>
    private bool CanStartRemoteParticipantFlashlight(string userId)
    {
        return CanPerformCallOperation() &&
               ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.FlashlightControl, userId) &&
               this._callService.FlashlightEnabledStates.Any(
                   p => p.ParticipantId == userId
                    && !p.IsEnabled
                    && p.IsSupported
                    && p.RequestState == ParticipantControlEnabledRequestState.Idle);
    }

    /// <summary>
    /// Determines whether this instance [can stop remote participant flashlight] the specified user identifier.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns>
    ///   <c>true</c> if this instance [can stop remote participant flashlight] the specified user identifier; otherwise, <c>false</c>.
    /// </returns>
    private bool CanStopRemoteParticipantFlashlight(string userId)
    {
        return CanPerformCallOperation() &&
               ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.FlashlightControl, userId) &&
               this._callService.FlashlightEnabledStates.Any(
                   p => p.ParticipantId == userId
                    && p.IsEnabled
                    && p.IsSupported
                    && p.RequestState == ParticipantControlEnabledRequestState.Idle);
    }

    /// <summary>
    /// Determines whether [is participant capability enabled] [the specified capability type].
    /// </summary>
    /// <param name="capabilityType">Type of the capability.</param>
    /// <param name="userId">The user identifier.</param>
    /// <returns>
    ///   <c>true</c> if [is participant capability enabled] [the specified capability type]; otherwise, <c>false</c>.
    /// </returns>
    private bool ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType capabilityType, string userId)
    {
        bool enabled = false;

        try
        {
            var controlCapabilities = this._callService.ParticipantControlCapabilities;
            var participantIndex = controlCapabilities.FindIndex(x => x.ParticipantId == userId);
            if(participantIndex >= 0)
            {
                var participantControlCapabilities = controlCapabilities[participantIndex];
                if (participantControlCapabilities.TryGetCapability(capabilityType, out var capabilityState) && capabilityState is not null)
                {
                    enabled = capabilityState.Value.Enabled;
                }
            }
        }
        catch { }

        return enabled;
    }

    /// <summary>
    /// Notifies the flashlight commands that their ability to execute may have changed.
    /// </summary>
    private void FlashlightCommandsNotifyCanExecuteChanged()
    {
        this.StartFlashlightCommand.NotifyCanExecuteChanged();
        this.StopFlashlightCommand.NotifyCanExecuteChanged();
        this.StartRemoteParticipantFlashlightCommand.NotifyCanExecuteChanged();
        this.StopRemoteParticipantFlashlightCommand.NotifyCanExecuteChanged();
    }
    #endregion
}
