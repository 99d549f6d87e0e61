/*
 * A role with an id, a name and a normalized name, all empty until set.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class UserRole
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NormalizedName { get; set; } = string.Empty;
}
