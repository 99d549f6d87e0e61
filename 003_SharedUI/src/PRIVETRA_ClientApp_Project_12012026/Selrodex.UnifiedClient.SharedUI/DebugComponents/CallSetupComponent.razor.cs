/*
 * Drives call-agent setup for debugging by turning private field values into arguments for the
 * injected view model's register, unregister and start-call commands. Each Can* method builds the
 * same argument its action method would send, so the command alone decides whether the action is
 * allowed. Two helpers map a registration state to an alert severity and a label.
 */
using System;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public partial class CallSetupComponent : NowComponent, IDisposable
{
    [Inject]
    private ICallAgentViewModel callAgentViewModel { get; set; } = null!;

    /// <summary>
    /// Display name and user id are filled from the view model at initialization; the other fields
    /// start empty or false.
    /// </summary>
    private string displayName = string.Empty;
    private string userId = string.Empty;
    private string accessToken = string.Empty;
    private string calleeIds = string.Empty;
    private bool withVideo = false;

    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", "callSetup");
        SetBindingContext(callAgentViewModel);

        displayName = callAgentViewModel.DisplayName;
        userId = callAgentViewModel.UserId;
    }

    public void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Registering and Unregistering share Warning; any value outside the four listed cases falls
    /// through to Info.
    /// </summary>
    private Severity GetAlertSeverity(RegistrationState registrationState)
    {
        switch (registrationState)
        {
            case RegistrationState.Registered:
                return Severity.Success;
            case RegistrationState.Registering:
            case RegistrationState.Unregistering:
                return Severity.Warning;
            case RegistrationState.Unregistered:
                return Severity.Error;
        }

        return Severity.Info;
    }

    /// <summary>
    /// Any state outside the four cases yields "Unknown".
    /// </summary>
    private string GetStateInfoText(RegistrationState registrationState)
    {
        switch (registrationState)
        {
            case RegistrationState.Registered:
                return "Registered";
            case RegistrationState.Unregistering:
                return "Unregistering...";
            case RegistrationState.Registering:
                return "Registering...";
            case RegistrationState.Unregistered:
                return "Unregistered";
        }

        return "Unknown";
    }

    /// <summary>
    /// Both build a new RegisterCredentials from the current fields, so the check and the action
    /// see identical input.
    /// </summary>
    private void Register() => callAgentViewModel.RegisterCommand.Execute(new RegisterCredentials(displayName, userId, accessToken));
    private bool CanRegister() => callAgentViewModel.RegisterCommand.CanExecute(new RegisterCredentials(displayName, userId, accessToken));

    /// <summary>
    /// Unregister takes no argument, so null goes to both Execute and CanExecute.
    /// </summary>
    private void Unregister() => callAgentViewModel.UnregisterCommand.Execute(null);
    private bool CanUnregister() => callAgentViewModel.UnregisterCommand.CanExecute(null);

    private void StartCall()
    {
        // FromStrings turns the raw callee id string and the video flag into the command argument.
        var startCallParameters = StartCallParameters.FromStrings(calleeIds, withVideo);
        callAgentViewModel.StartCallCommand.Execute(startCallParameters);
    }

    private bool CanStartCall()
    {
        var startCallParameters = StartCallParameters.FromStrings(calleeIds, withVideo);
        return callAgentViewModel.StartCallCommand.CanExecute(startCallParameters);
    }
}
