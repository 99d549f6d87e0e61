/*
 * Pairs a group's external id with its display name, both empty by default.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class EntraGroupDM
    {
        public string ExternalGroupId { get; set; } = string.Empty;
        public string DisplayName    { get; set; } = string.Empty;
    }
}
