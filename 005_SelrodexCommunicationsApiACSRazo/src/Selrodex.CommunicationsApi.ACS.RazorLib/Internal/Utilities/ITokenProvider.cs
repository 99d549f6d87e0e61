/*
 * Asynchronously supplies a token string and accepts a cancellation token.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

public interface ITokenProvider
{
    Task<string> GetTokenAsync(CancellationToken cancellationToken);
}
