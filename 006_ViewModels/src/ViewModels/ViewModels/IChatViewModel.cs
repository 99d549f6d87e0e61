/*
 * Extends the shared chat contract with call state, the chat API version, and paging through
 * MorePages and GetPreviousPageCommand. GoToMessageCommand is keyed by a DateTimeOffset rather
 * than a message id.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IChatViewModel : IChatViewModelBase
{
    #region Properties

    string ChatApiVersion { get; }

    bool IsCallActive { get; }

    bool MorePages { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Returns ContactDM entries, while ChatParticipants on the base contract holds
    /// ChatParticpantDM entries.
    /// </summary>
    List<ContactDM> GetChatParticipantContacts();

    #endregion

    #region Commands

    /// <summary>
    /// A bool is passed when a call starts; this contract does not say what it means.
    /// </summary>
    IAsyncRelayCommand<bool> StartCallCommand { get; }

    IAsyncRelayCommand InactivateChatCommand { get; }

    IAsyncRelayCommand GetPreviousPageCommand { get; }

    IAsyncRelayCommand<DateTimeOffset> GoToMessageCommand { get; }

    #endregion
}
