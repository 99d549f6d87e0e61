/*
 * Pairs a user id with an AcsId, both empty strings until set.
 */
namespace Selrodex.UnifiedClient.Services.Models.Token;

public class AcsUserModel
{
    public string UserId { get; set; } = string.Empty;

    public string AcsId { get; set; } = string.Empty;
}
