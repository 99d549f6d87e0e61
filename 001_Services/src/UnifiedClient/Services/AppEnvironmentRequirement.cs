/*
 * Marker authorization requirement with no data, met when the settings provider allows switching
 * between app environments.
 */
using Microsoft.AspNetCore.Authorization;

namespace Selrodex.UnifiedClient.Services;

public class AppEnvironmentRequirement : IAuthorizationRequirement
{
    public class AppEnvironmentAuthorizationHandler : AuthorizationHandler<AppEnvironmentRequirement>
    {
        private readonly ISettingsProvider _settingsProvider;
        public AppEnvironmentAuthorizationHandler(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, AppEnvironmentRequirement requirement)
        {
            // The check is synchronous. When switching is not allowed, the handler does nothing
            // and returns a completed task, leaving the requirement unmet.
            if (_settingsProvider.AllowEnvironmentSwitching)
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
