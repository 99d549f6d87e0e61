/*
 * Pairs an external id with a user id, both empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class UseridMappingModel
{
    public string ExternalId { get; set; } = string.Empty;

    public string UserId { get; set; } = string.Empty;
}
