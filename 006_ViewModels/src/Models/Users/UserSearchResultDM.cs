/*
 * A user search hit with state, roles, groups, user type, contact and last activity time.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public class UserSearchResultDM
{
    public string DisplayName
    {
        get
        {
            // Empty when Contact is null or has no Name.
            return Contact?.Name ?? String.Empty;
        }
    }
    public bool State { get; set; } = true;
    public List<string> Roles { get; set; } = new List<string>();
    public List<string> Groups { get; set; } = new List<string>();
    public string UserType { get; set; } = String.Empty;
    public ContactDM? Contact { get; set; }
    public DateTime? LastActivityTime { get; set; }
}
