/*
 * Describes a division with a required id, effective id and name, an optional brand id, and
 * external group id and group lists that start empty.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class DivisionDM
    {
        public required string Id { get; set; }
        public required string EffectiveId { get; set; }
        public required string Name { get; set; }
        public string? BrandId { get; set; }
        public bool IsBaseTenant { get; set; }
        public List<string> ExternalGroupIds { get; set; } = [];
        public List<EntraGroupDM> EntraGroups { get; set; } = [];
    }
}
