/*
 * Content kinds for the persistent drawer; None means it shows nothing.
 */
namespace Selrodex.UnifiedClient.SharedUI;

public enum PersistentDrawerContent
{
    None,
    Chat,
    IdaCaptions,
    ParticipantsList,
    CallMedia
}
