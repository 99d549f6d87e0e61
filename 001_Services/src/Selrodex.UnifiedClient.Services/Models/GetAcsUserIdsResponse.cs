/*
 * Response wrapping a list of AcsUserModel entries, which is empty by default.
 */
using Selrodex.UnifiedClient.Services.Models.Token;

namespace Selrodex.UnifiedClient.Services.Models;

public class GetAcsUserIdsResponse
{
    public List<AcsUserModel> AcsUserModels { get; set; } = new List<AcsUserModel>();
}
