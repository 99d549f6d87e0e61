using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Follows the open chat thread so that its participants can be left out of the contacts offered.</summary>
public partial class AddParticipantToChatViewModel
{
    public AddParticipantToChatViewModel(IChatService chatService)
    {
        _chatService = chatService;
        _chatService.RegisterPropertyChangedCallback(s => s.ChatThreadId, HandleChatThreadIdChanged);
        HandleChatThreadIdChanged();
    }
}
