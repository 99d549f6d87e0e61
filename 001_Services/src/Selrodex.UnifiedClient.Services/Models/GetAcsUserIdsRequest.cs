/*
 * Request listing user ids to look up, with a CreateIfNotExist flag that defaults to false.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class GetAcsUserIdsRequest
{
    public List<string> UserIds { get; set; } = new List<string>();

    public bool CreateIfNotExist { get; set; }
}
