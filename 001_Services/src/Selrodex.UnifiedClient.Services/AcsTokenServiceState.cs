/*
 * Values of IAcsAccessTokenService.State: idle, refreshing a token, or revoking one.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AcsTokenServiceState
{
    Idle,
    RefreshingToken,
    RevokingToken,
}
