/*
 * Keeps a UI-facing view of the chat service's current thread. The constructor subscribes to
 * service notifications, registers callbacks for IdaChatThread and State, and then syncs once.
 * Each thread change creates or updates a ChatThreadDM, merges new messages in sequence order, and
 * then publishes the thread id, topic and participants. Sending is allowed only while a thread id
 * is set and the service is Idle. A thread-not-found notification shows a warning and then clears
 * the chat. Dispose detaches the notification handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class IdaChatViewModel : ViewModelBase<ChatNotificationCodeDM>, IIdaChatViewModel
    {
        private readonly IIdaChatService _idaChatService;

        public IdaChatViewModel(IIdaChatService idaChatService)
        {
            _idaChatService = idaChatService;
            _idaChatService.NotificationRaised += IdaChatServiceNotificationRaised;
            _idaChatService.RegisterPropertyChangedCallback(nameof(IIdaChatService.IdaChatThread), HandleIdaChatThreadChanged);
            // Re-evaluating CanSendMessage on every State change lets the send command enable and
            // disable as the service enters or leaves Idle.
            _idaChatService.RegisterPropertyChangedCallback(nameof(IIdaChatService.State), SendChatMessageCommand.NotifyCanExecuteChanged);
            // The initial call shows a thread that already existed before this view model was
            // created.
            HandleIdaChatThreadChanged();
        }
        private bool disposed = false;
        /// <summary>
        /// Holds the current thread model across callbacks. It stays null until a thread with both
        /// a topic and a last message arrives.
        /// </summary>
        private ChatThreadDM? _idaChatThreadDM = null;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SendChatMessageCommand))]
        private string _chatThreadId = string.Empty;

        [ObservableProperty]
        private string? _chatTopic;

        [ObservableProperty]
        private List<ChatMessageDM> _chatMessages = new();

        [ObservableProperty]
        private List<ChatThreadDM.ChatParticpantDM> _chatParticipants = new List<ChatThreadDM.ChatParticpantDM>();


        [ObservableProperty]
        private string _acsUserId = string.Empty;

        [ObservableProperty]
        private string? _displayName;

        public string? DraftChatMessage { get; set; }

        [RelayCommand(CanExecute = nameof(CanSendMessage))]
        private async Task SendChatMessageAsync(string msg)
        {
            await _idaChatService.SendChatMessageAsync(msg);
        }

        [RelayCommand]
        public async Task ClearAsync()
        {
            await _idaChatService.ClearChatMessagesAsync();
        }

        private void HandleIdaChatThreadChanged()
        {
            if (_idaChatService.IdaChatThread == null) return;
            // A thread missing its topic or last message is ignored entirely, leaving the
            // previously shown state unchanged.
            if (string.IsNullOrEmpty(_idaChatService.IdaChatThread.Topic) || string.IsNullOrEmpty(_idaChatService.IdaChatThread.LastMessage))
            {
                return;
            }

            if (_idaChatThreadDM == null)
            {
                _idaChatThreadDM = new ChatThreadDM(_idaChatService.IdaChatThread);
            }
            else
            {
                // A different thread id means the held messages belong to another thread; clearing
                // them first keeps the merge below from mixing the two threads.
                if (_idaChatThreadDM.ThreadId != _idaChatService.IdaChatThread.ChatThreadId)
                {
                    ChatMessages.Clear();
                }
                _idaChatThreadDM.Update(_idaChatService.IdaChatThread);
            }

            UpdateMessages();

            ChatThreadId = _idaChatThreadDM.ThreadId;
            ChatTopic = _idaChatThreadDM.Topic;
            ChatParticipants = _idaChatThreadDM.Participants;
        }

        private void UpdateMessages()
        {
            // The null-forgiving operator relies on the only caller having already returned when
            // IdaChatThread is null.
            foreach (var message in _idaChatService.IdaChatThread!.Messages)
            {
                // Messages whose SequenceId is already present are skipped, so repeated callbacks
                // do not add duplicates.
                if (!ChatMessages.Exists(cm => cm.SequenceId == message.SequenceId))
                {
                    ChatMessageDM newMessage = new IdaChatMessageDM(message);
                    // idx counts the existing messages whose sequence id is not greater than the
                    // new one. For example, with 1, 3, 5 and a new 4, the loop stops at 5 with idx
                    // 2, giving 1, 3, 4, 5. Both ids must parse as integers, or int.Parse throws.
                    var idx = 0;
                    foreach (var existingMessage in ChatMessages)
                    {
                        if (int.Parse(existingMessage.SequenceId) > int.Parse(message.SequenceId))
                        {
                            break;
                        }
                        idx++;
                    }

                    ChatMessages.Insert(idx, newMessage);
                }
            }

            // Inserts into the existing list raise no notification; assigning a new list instance
            // goes through the generated setter so the UI refreshes.
            ChatMessages = new List<ChatMessageDM>(ChatMessages);
        }

        private async void IdaChatServiceNotificationRaised(NotificationArgs<ChatNotificationCode, object?> args)
        {
            // A null args or any other code falls to default and does nothing.
            switch (args?.Code)
            {
                case ChatNotificationCode.IdaChatResponseUnavailable:
                    NotificationHelper.RaiseWarning(ChatNotificationCodeDM.IdaChatResponseUnavailableError,
                        Strings.IdaResponseUnavailable);
                    break;
                case ChatNotificationCode.ChatThreadNotFound:
                    NotificationHelper.RaiseWarning(ChatNotificationCodeDM.IdaChatThreadNotFound,
                           Strings.IdaChatThreadNotFound);
                    // Clearing after the warning asks the service to drop the messages of the
                    // thread that could not be found.
                    await ClearAsync();
                    break;
                default:
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only NotificationRaised is detached here; the property-changed callbacks registered in
        /// the constructor are not removed by this method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                _idaChatService.NotificationRaised -= IdaChatServiceNotificationRaised;
            }

            disposed = true;
        }

        private bool CanSendMessage() => !string.IsNullOrEmpty(ChatThreadId)
            && _idaChatService.State == IdaChatServiceState.Idle;

        public bool SaveDraftChatMessage(string draftMessage) => true;

        public string GetDraftChatMessage() => string.Empty;
    }
}
