/*
 * Request body carrying a division name and its external ids, both empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class DivisionRequest
{
    public string Name { get; set; } = string.Empty;

    public IReadOnlyCollection<string> ExternalIds { get; set; } = Array.Empty<string>();
}
