/*
 * Two parameter holders for adding people to a call. One is built from contacts, and their AcsId
 * values become the callee ids. The other is built from plain callee id strings. Each IsValid
 * rejects an empty list and any missing id.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public class AddContactParticipantParameters
{
    public List<ContactDM> Contacts { get; } = new();

    public AddContactParticipantParameters(ContactDM contact)
    {
        Contacts.Add(contact);
    }

    public AddContactParticipantParameters(List<ContactDM> contacts)
    {
        Contacts = contacts;
    }

    public List<string> GetCalleeIds()
    {
        return Contacts.Select(c => c.AcsId).ToList();
    }

    public bool IsValid()
    {
        // Every contact must have both UserId and AcsId set; GetCalleeIds does no such check.
        return Contacts.Count > 0 && !Contacts.Exists(contact => string.IsNullOrEmpty(contact.UserId) || string.IsNullOrEmpty(contact.AcsId));
    }
}

public class AddParticipantParameters
{
    public List<string> CalleeIds { get; }

    public AddParticipantParameters()
    {
        CalleeIds = new List<string>();
    }

    public AddParticipantParameters(string calleeId)
    {
        CalleeIds = new List<string> { calleeId };
    }

    public AddParticipantParameters(List<string> calleeIds)
    {
        CalleeIds = calleeIds;
    }

    public bool IsValid()
    {
        return CalleeIds.Count > 0 && !CalleeIds.Exists(string.IsNullOrWhiteSpace);
    }
}
