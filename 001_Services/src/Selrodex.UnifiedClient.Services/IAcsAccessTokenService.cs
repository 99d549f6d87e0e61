/*
 * ACS token service exposing endpoint, state, user ID and chat API version, with token refresh and
 * an ACS user lookup that can optionally create missing users.
 */
using Selrodex.UnifiedClient.Services.Models.Token;

namespace Selrodex.UnifiedClient.Services;

public interface IAcsAccessTokenService : IServiceBase
{
    Uri AcsEndpoint { get; }

    AcsTokenServiceState State { get; }

    string AcsUserId { get; }

    string ChatApiVersion { get; }

    Task<string> RefreshAcsAccessToken();

    Task<List<AcsUserModel>?> GetAcsUserIdsAsync(List<string> userIds, bool createIfNotExist = false, CancellationToken cancelToken = default);
}
