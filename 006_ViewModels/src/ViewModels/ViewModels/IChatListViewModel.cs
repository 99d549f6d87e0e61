/*
 * Chat list contract: a list of chat threads, several thread ids for the starting, current, most
 * recent and active Ida chat, and an Ida active flag. It also has a search term with a synchronous
 * search command, and async commands that open or delete a chat by a string id.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IChatListViewModel : IViewModelBase
{
    #region Properties

    List<ChatThreadDM> ChatThreadList { get; }

    string StartChatThreadId { get; }

    string ActiveCallMeetingId { get; }

    string ChatThreadId { get; }

    string MostRecentChatThreadId { get; }

    string ActiveIdaChatThreadId { get; }

    bool IsIdaActive { get; }
    string SearchTerm { get; set; }

    #endregion

    #region Commands

    /// <summary>
    /// This is an event that sits in the Commands region. A subscriber stays referenced by the view
    /// model until it unsubscribes.
    /// </summary>
    event EventHandler OnActivatedEvent;

    IAsyncRelayCommand<string> GotoExistingChatCommand { get; }

    IAsyncRelayCommand<string> DeleteChatCommand { get; }

    IRelayCommand SearchChatsCommand { get; }

    #endregion
}
