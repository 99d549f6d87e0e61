/*
 * Groups annotation items per user within one set. HasAnnotations is true as soon as any user
 * holds at least one item, and false when there are no users or every user's list is empty.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public class AnnotationSetDM
{
    public AnnotationSetTypeDM AnnotationType { get; set; }
    public List<AnnotationUserDM> Users { get; set; } = new();
    public string Id { get; set; } = string.Empty;
    public bool IsCallBased { get; set; }
    public bool HasAnnotations
    {
        get
        {
            foreach (AnnotationUserDM user in Users)
            {
                if (user.Items.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

public class AnnotationUserDM
{
    public string UserId { get; set; } = string.Empty;
    public string AcsUserId { get; set; } = string.Empty;
    /// <summary>
    /// Get-only: callers add and remove items on this list rather than replacing it.
    /// </summary>
    public List<AnnotationItemDM> Items { get; } = new List<AnnotationItemDM>();

    public AnnotationUserDM() { }

    public AnnotationUserDM(string userId, string? acsUserId = null)
    {
        UserId = userId;
        // A null id is stored as an empty string, keeping the property non-null.
        AcsUserId = acsUserId ?? string.Empty;
    }
}
