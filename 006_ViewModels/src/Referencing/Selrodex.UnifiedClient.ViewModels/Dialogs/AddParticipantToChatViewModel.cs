/*
 * Adds participants to the chat service's current chat thread and reports the result through
 * CommandCompletedEvent. A separate handler rebuilds the observable list of participant raw IDs
 * for that thread from the service's cached threads.
 */
using Azure.Communication.Chat;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Chat;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class AddParticipantToChatViewModel : ObservableObject, IAddParticipantToChatViewModel
{
    [ObservableProperty()]
    private List<string> _chatThreadParticipantIds;

    private readonly IChatService _chatService;

    [RelayCommand(CanExecute = nameof(CanAddParticipantToChat))]
    public async Task<string> AddParticipantToChatAsync(AddParticipantToChatParameters parameters) 
    {
        // IncludeChatHistory picks the time passed as utcTimeToHide: MinValue when history is
        // included, and the current UTC instant when it is not.
        var utcTimeToHide = parameters.IncludeChatHistory ? DateTimeOffset.MinValue : DateTimeOffset.UtcNow;
        string result = await _chatService.AddParticipantsToChatAsync(parameters.ParticipantIds, _chatService.ChatThreadId, utcTimeToHide);
        // Subscribers get the service's result string with the AddParticipantsToChat action; if
        // the service throws, the event is skipped.
        CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.AddParticipantsToChat, result));
        return result;
    }

    private bool CanAddParticipantToChat(AddParticipantToChatParameters parameters)
    {
        return parameters.IsValid() && _chatService.State == ChatServiceState.NotInChat;
    }

    private void HandleChatThreadIdChanged()
    {
        var chatParticipantIds = new List<string>();
        // Find returns null when no cached thread matches the current ID, which leaves the list
        // empty.
        ChatThread chatThread = _chatService.ChatThreads.Find(x => x.ChatThreadId == _chatService.ChatThreadId);
        if (chatThread is not null)
        {
            foreach (ChatParticipant item in chatThread.Participants)
            {
                chatParticipantIds.Add(item.User.RawId);
            }
        }

        // A new list instance is assigned so that the generated setter sees a changed reference
        // and raises a notification.
        ChatThreadParticipantIds = chatParticipantIds;
    }

    public event EventHandler<ContactActionEventArgs> CommandCompletedEvent;
}
