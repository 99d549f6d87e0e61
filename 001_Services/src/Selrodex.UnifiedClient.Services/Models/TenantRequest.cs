/*
 * Request with an optional TeamsEnabled flag, which is null when not given.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class TenantRequest
{
    public bool? TeamsEnabled { get; set; }
}
