/*
 * Named list type for suggested responses, adding no members.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaSuggestedResponseList : List<IdaSuggestedResponse>
{
}
