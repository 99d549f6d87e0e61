/*
 * Members shared by chat view models: thread id, topic, message and participant lists, AcsUserId,
 * display name and a draft message. It also has an async send command that takes a string, and
 * notifications use ChatNotificationCodeDM.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IChatViewModelBase : IViewModelBase<ChatNotificationCodeDM>
{
    #region Properties

    string ChatThreadId { get; }

    string ChatTopic { get; set; }

    List<ChatMessageDM> ChatMessages { get; }
    List<ChatThreadDM.ChatParticpantDM> ChatParticipants { get; }

    string AcsUserId { get; }

    string DisplayName { get; set; }

    /// <summary>
    /// This is settable and separate from the string given to SendChatMessageCommand.
    /// </summary>
    string DraftChatMessage { get; set; }

    #endregion

    #region Commands

    IAsyncRelayCommand<string> SendChatMessageCommand { get; }

    #endregion
}
