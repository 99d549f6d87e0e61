/*
 * Contact action contract. Async commands add a contact participant or a Teams participant, start
 * a call, or start a chat, and each takes its own parameter type. CommandCompletedEvent carries
 * ContactActionEventArgs to subscribers, and flags expose call state and Teams ad hoc calling.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;
using System;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IContactsActionViewModel : IViewModelBase
{
    #region Events

    event EventHandler<ContactActionEventArgs> CommandCompletedEvent;

    #endregion

    #region Properties

    bool IsCallActive { get; }

    bool TeamsAdHocCallingEnabled { get; }


    #endregion

    #region Commands

    IAsyncRelayCommand<AddContactParticipantParameters> AddParticipantCommand { get; }

    /// <summary>
    /// Takes AddParticipantParameters, not the AddContactParticipantParameters that
    /// AddParticipantCommand uses.
    /// </summary>
    IAsyncRelayCommand<AddParticipantParameters> AddTeamsParticipantCommand { get; }

    IAsyncRelayCommand<StartCallParameters> StartCallCommand { get; }

    IAsyncRelayCommand<StartChatParameters> StartChatCommand { get; }

    #endregion
}
