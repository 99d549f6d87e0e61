/// <summary>
/// ViewModel for managing call transcription state and interactions.
/// </summary>
namespace Selrodex.UnifiedClient.ViewModels.Call;

using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

public partial class CallTranscriptionViewModel : ViewModelBase<CallNotificationCodeDM>, ICallTranscriptionViewModel
{    
    private readonly ICallService _callService;
    private readonly IAppConfigurationService _appConfigurationService;
    private bool _disposed;

    [ObservableProperty]
    private bool _isCallActive;

    [ObservableProperty]
    private bool _isCallTranscriptionOn;

    [ObservableProperty]
    private string _spokenLanguage = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="CallTranscriptionViewModel"/> class.
    /// </summary>
    /// <param name="callService">The call service for call controls.</param>
    /// <param name="appConfigurationService">The application configuration service for default closed caption control</param>
    public CallTranscriptionViewModel(ICallService callService, IAppConfigurationService appConfigurationService)
    {
        _callService = callService;
        _appConfigurationService = appConfigurationService;

        // Two-way bind the IsCallTranscriptionOn property between model and service
        this.Bind(vm => vm.IsCallTranscriptionOn, _callService, s => s.IsCallTranscriptionOn, BindingMode.TwoWay);

        // Execute HandleIsCallActiveChanged if the value of the IsCallActive property on the service changes
        _callService.RegisterPropertyChangedCallback(nameof(_callService.IsCallActive), HandleIsCallActiveChanged);

        // Execute HandleClosedCaptionsInfoChanged if the value of the ClosedCaptionsInfo property on the service changes
        _callService.RegisterPropertyChangedCallback(nameof(_callService.ClosedCaptionsInfo), HandleClosedCaptionsInfoChanged);

        // Subscribe to broadcasted CallNotificationCodes for performing actions on the UI
        _callService.NotificationRaised += CallService_NotificationRaised;

        // Handle app configuration changes to update closed captions language
        _appConfigurationService.RegisterPropertyChangedCallback(nameof(_appConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
    }

    /// <summary>
    /// Disposes managed and unmanaged resources.
    /// </summary>
    /// <param name="disposing">true, if called in the application, false if called from a gc finalizer</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Dispose Managed Resources and Unsubscribe Events
                _callService.NotificationRaised -= CallService_NotificationRaised;
                _callService.RemovePropertyChangedCallback(nameof(_callService.ClosedCaptionsInfo), HandleClosedCaptionsInfoChanged);
                _callService.RemovePropertyChangedCallback(nameof(_callService.IsCallActive), HandleIsCallActiveChanged);
                _appConfigurationService.RemovePropertyChangedCallback(nameof(_appConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Disposes managed and unmanaged resources
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private void HandleIsCallActiveChanged()
    {
        if (IsCallActive && !_callService.IsCallActive)
        {
            NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallDeactivated);
        }

        IsCallActive = _callService.IsCallActive;
    }

    private void CallService_NotificationRaised(Utility.Notification.NotificationArgs<CallNotificationCode, object?> args)
    {
        switch (args.Code)
        {
            case CallNotificationCode.CallTranscriptionEnabled:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallTranscriptionEnabled);
                break;
            case CallNotificationCode.CallTranscriptionDisabled:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallTranscriptionDisabled);
                break;
            default:
                break;
        }
    }
    
    private void HandleClosedCaptionsInfoChanged()
    {
        UpdateLanguageProperties();
    }
    
    private void HandleApplicationSettingsChanged()
    {
        UpdateLanguageProperties();
    }
    
    private void UpdateLanguageProperties()
    {
        SpokenLanguage = string.IsNullOrWhiteSpace(_callService.ClosedCaptionsInfo.SpokenLanguage) 
            ? _appConfigurationService.EffectiveSettings?.ClosedCaptionsSpokenLanguage?.EffectiveValue?.ToString() ?? "en-us" 
            : _callService.ClosedCaptionsInfo.SpokenLanguage;
    }
}
