/*
 * Holds a contact group: an external identifier, a display name and member contact ids.
 */
namespace Selrodex.UnifiedClient.Services.Models.Contacts;

public class ContactGroup
{
    public required string ExternalId { get; set; }

    public string Name { get; set; } = "";

    public List<string> ContactIds { get; set; } = new();
}
