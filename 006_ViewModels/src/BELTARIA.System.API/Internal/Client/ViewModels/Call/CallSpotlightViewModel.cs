/*
 * Exposes spotlight start and stop actions as bindable commands for the local user, remote
 * participants and images, enabled only while a call is live. The constructor registers callbacks
 * on the call service's IsCallActive, CallState and ActiveCallInfo properties, so each change
 * re-evaluates the commands' enabled state through CanPerformCallOperation. A change to the
 * service's spotlighted participants goes to a separate handler. The remote and image commands
 * forward only the Id of their parameter object.
 */
namespace Selrodex.UnifiedClient.ViewModels.Call;

using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AutoMapper;


public partial class CallSpotlightViewModel : ObservableObject, ICallSpotlightViewModel
{
    /// <summary>
    /// Call service that carries out local and remote spotlight operations; its call state decides
    /// whether the commands can run.
    /// </summary>
    private readonly ICallService _callService;
    private readonly ISpotlightImageService _spotlightImageService;

    private readonly IMapper _mapper;

    /// <summary>
    /// The toolkit's source generator turns this field into a SpotlightedParticipants property that
    /// raises change notifications.
    /// </summary>
    [ObservableProperty]
    private List<SpotlightedParticipant> spotlightedParticipants = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="CallSpotlightViewModel"/> class.
    /// </summary>
    /// <param name="callService">The call session for call controls.</param>
    /// <param name="mapper">Automapper for mapping participantViewModel to chatparticipant</param>
    /// <param name="spotlightImageService">The service for image spotlight controls.</param>
    public CallSpotlightViewModel(ICallService callService, ISpotlightImageService spotlightImageService, IMapper mapper)
    {
        _callService = callService;
        _spotlightImageService = spotlightImageService;
        _mapper = mapper;

        // Explicitly subscribe to the property changed callback to ensure the context is set right
        _callService.RegisterPropertyChangedCallback(nameof(_callService.IsCallActive), SpotlightCommandsNotifyCanExecuteChanged);
        // These three registrations cover every value read by CanPerformCallOperation, so the
        // commands' enabled state refreshes whenever any of them changes.
        _callService.RegisterPropertyChangedCallback(nameof(_callService.CallState), SpotlightCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(_callService.ActiveCallInfo), SpotlightCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(_callService.SpotlightedParticipants), HandleSpotlightedParticipantsChanged);
    }

    /// <summary>
    /// RelayCommand on a Task-returning method generates an async StartLocalSpotlightCommand whose
    /// CanExecute calls CanPerformCallOperation.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public async Task StartLocalSpotlightAsync()
    {
        await _callService.StartLocalSpotlightAsync();
    }

    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public async Task StopLocalSpotlightAsync()
    {
        await _callService.StopLocalSpotlightAsync();
    }

    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public async Task StartRemoteSpotlightAsync(RemoteSpotlightParameters parameters)
    {
        // Only the Id is passed on, and a null parameters object would throw here.
        await _callService.StartRemoteSpotlightAsync(parameters.Id);
    }

    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public async Task StopRemoteSpotlightAsync(RemoteSpotlightParameters parameters)
    {
        await _callService.StopRemoteSpotlightAsync(parameters.Id);
    }

    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public async Task StopImageSpotlightAsync(RemoteSpotlightParameters parameters)
    {
        // Passes true as the second argument alongside the image Id.
        await _spotlightImageService.StopImageSpotlightAsync(parameters.Id, true);
    }

    private bool CanPerformCallOperation()
    {
        // All three conditions must hold. For example, an active call whose state is Disconnected,
        // or one with an empty CallId, disables every spotlight command.
        return _callService.IsCallActive
            && _callService.CallState != CallState.Disconnected
            && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
    }

    private void SpotlightCommandsNotifyCanExecuteChanged()
    {
        // The generated commands do not re-query CanExecute on their own, so each of the five is
        // told to re-evaluate.
        StartLocalSpotlightCommand.NotifyCanExecuteChanged();
        StopLocalSpotlightCommand.NotifyCanExecuteChanged();
        StartRemoteSpotlightCommand.NotifyCanExecuteChanged();
        StopRemoteSpotlightCommand.NotifyCanExecuteChanged();
        StopImageSpotlightCommand.NotifyCanExecuteChanged();
    }
}
