/*
 * Purposes a contact selector serves: starting calls or chats and adding participants.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public enum ContactSelectorAction
{
    AudioCall,
    VideoCall,
    NewChat,
    AddParticipantsToChat,
    AddParticipantToCall,
    AddParticipantToMeetingFailed
}
