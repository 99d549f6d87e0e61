/*
 * Login state, user, token and claims, with async login and logout and a synchronous Cancel. Two
 * logout events use Func<Task> handlers that return tasks, and LogoutError reports an
 * AuthLogoutError.
 */
using System.Security.Claims;
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.Services;

public interface IAuthService : IServiceBase<AuthNotificationCode>
{
    event Func<Task>? OnLogout;

    event Func<Task>? OnLogoutCancelled;

    AuthServiceState State { get; }

    User? User { get; }

    string? AccessToken { get; }

    ClaimsPrincipal? ClaimsUser { get; }

    bool FirstLogin { get; }

    bool IsLoggedIn { get; }

    string AcsUserId { get; }

    AuthLogoutError LogoutError { get; }

    Task<ClaimsPrincipal?> GetClaimsPrincipalAsync(CancellationToken cancellationToken = default);

    Task LoginAsync();

    Task LogoutAsync();

    void Cancel();
}
