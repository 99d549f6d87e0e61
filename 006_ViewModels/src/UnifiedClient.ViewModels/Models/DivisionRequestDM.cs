/*
 * Carries a division's optional id, its name and external ids; the id stays null when unset.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class DivisionRequestDM
    {
        public string? Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public IReadOnlyCollection<string> ExternalIds { get; set; } = [];
    }
}
