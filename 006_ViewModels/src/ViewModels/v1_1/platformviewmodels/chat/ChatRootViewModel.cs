/*
 * Tracks a regular chat service and an IDA chat service and exposes two flags for the view:
 * whether the IDA chat should be shown and whether it is busy. The constructor registers change
 * callbacks that copy service values into private fields and recompute IsIdaChat. IsIdaChat is
 * true only when no regular chat thread is set, IDA is active and an IDA thread id is known.
 */
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class ChatRootViewModel : ViewModelBase, IChatRootViewModel
    {
        private readonly IChatService _chatService;
        private readonly IIdaChatService _idaChatService;

        [ObservableProperty]
        private bool _isIdaChat;

        [ObservableProperty]
        private bool _isIdaBusy;

        private bool _isIdaActive;

        private string _chatThreadId = string.Empty;
        private string _idaChatThreadId = string.Empty;

        public ChatRootViewModel(IChatService chatService, IIdaChatService idaChatService)
        {
            _chatService = chatService;
            _idaChatService = idaChatService;

            // The fields start empty and false, so IsIdaChat stays false until these handlers
            // supply values.
            _chatService.RegisterPropertyChangedCallback(s => s.ChatThreadId, HandleChatThreadIdChanged);

            _idaChatService.RegisterPropertyChangedCallback(s => s.IdaChatThread, HandleIdaChatThreadChanged);
            _idaChatService.RegisterPropertyChangedCallback(s => s.IsActive, HandleIdaIsActiveChanged);
            _idaChatService.RegisterPropertyChangedCallback(s => s.State, HandleIdaChatServiceStateChanged);
        }

        [RelayCommand]
        private async Task InactivateChatAsync()
        {
            await _chatService.InactivateCurrentChatAsync();
        }

        [RelayCommand]
        private async Task IdaOptionsAsync(string option)
        {
            // Only the clear-chat option is acted on; any other option string does nothing.
            if (option == Strings.IdaClearChat)
            {
                await _idaChatService.ClearChatMessagesAsync();
            }
        }

        private void HandleChatThreadIdChanged()
        {
            _chatThreadId = _chatService.ChatThreadId;

            UpdateIsIdaChat();
        }

        private void HandleIdaChatThreadChanged()
        {
            // When the thread becomes null, the last IDA thread id is kept and IsIdaChat is not
            // recomputed.
            if (_idaChatService.IdaChatThread is not null)
            {
                _idaChatThreadId = _idaChatService.IdaChatThread.ChatThreadId;
                UpdateIsIdaChat();
            }
        }

        private void HandleIdaIsActiveChanged()
        {
            _isIdaActive = _idaChatService.IsActive;
            UpdateIsIdaChat();
        }

        private void HandleIdaChatServiceStateChanged()
        {
            // Any state other than Idle counts as busy.
            IsIdaBusy = _idaChatService.State != IdaChatServiceState.Idle;
        }

        private void UpdateIsIdaChat()
        {
            // For example, an empty chat thread id, active IDA and IDA id "x" give true; setting a
            // regular chat id then gives false.
            IsIdaChat = string.IsNullOrWhiteSpace(_chatThreadId) &&
                        _isIdaActive &&
                        !string.IsNullOrWhiteSpace(_idaChatThreadId);
        }
    }
}
