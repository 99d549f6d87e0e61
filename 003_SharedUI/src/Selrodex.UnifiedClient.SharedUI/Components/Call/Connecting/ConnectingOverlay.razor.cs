/*
 * Drives the overlay shown while a call connects. It registers tracking, binds the injected
 * connecting view model and listens for its CallStarted event to move the user to the call page.
 * The handler is attached in OnInitialized and detached in Dispose. GetCalleeNames builds the
 * label naming who is being reached.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Connecting;

public partial class ConnectingOverlay : NowComponent, IDisposable
{
    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IConnectingViewModel connectingViewModel { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "connecting", "overlay" });

        SetBindingContext(connectingViewModel);
            
        connectingViewModel.CallStarted += CallConnectedEventHandler;
    }

    public void Dispose()
    {
        // Detaching first stops the view model from invoking the handler of a disposed component.
        connectingViewModel.CallStarted -= CallConnectedEventHandler;
        base.Dispose();
    }

    private void CallConnectedEventHandler(object sender, EventArgs e)
    {
        // Skips navigating when the call page is already shown.
        if (!navigationManager.IsOnPage("/call"))
        {
            navigationManager.NavigateTo("/call");
        }
    }

    private string GetCalleeNames()
    {
        string names = "";

        // This guard matters because Aggregate without a seed throws on an empty sequence, so
        // having no names yields an empty string.
        if (connectingViewModel.ConnectingParticipantNames.Any())
        {
            int maxNames = connectingViewModel.ConnectingParticipantNames.Count > 2 ? 2 : connectingViewModel.ConnectingParticipantNames.Count;
            names = connectingViewModel.ConnectingParticipantNames.Take(maxNames)
                .Select(n => n)
                .Aggregate((current, next) => $"{current}, {next}");
            if (connectingViewModel.ConnectingParticipantNames.Count > 2)
            {
                var remainingCount = connectingViewModel.ConnectingParticipantNames.Count - 2;
                // For names A, B, C and D this gives "A, B +2 participants."; exactly one extra
                // name uses the singular word.
                names += $" +{remainingCount} {(remainingCount == 1 ? Strings.Participant.ToLower() : Strings.Participants.ToLower())}.";
            }
        }

        return names;
    }
}
