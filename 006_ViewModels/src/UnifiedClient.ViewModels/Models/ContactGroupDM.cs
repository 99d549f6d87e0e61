/*
 * Groups contacts under a required external id and a name; the contact list starts empty.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class ContactGroupDM
    {
        public required string ExternalId { get; set; }
        public string Name { get; set; } = "";

        public List<ContactDM> Contacts { get; set; } = [];
    }
}
