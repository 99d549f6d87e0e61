/*
 * Presents the join-Teams-meeting content, registering tracking and binding the injected join
 * meeting view model.
 */
using System;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels.Call;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.JoinTeamsMeeting;

public partial class JoinTeamsMeetingContent : NowComponent, IDisposable
{
    [Inject]
    private IJoinMeetingViewModel viewModel { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "joinTeamsMeeting", "content" });

        SetBindingContext(viewModel);
    }

    public void Dispose() => base.Dispose();

    /// <summary>
    /// Queries the join command with a null parameter, so the markup can reflect whether joining is
    /// currently allowed.
    /// </summary>
    private bool CanJoinTeamsMeeting() => viewModel.JoinTeamsMeetingCommand.CanExecute(null);
}
