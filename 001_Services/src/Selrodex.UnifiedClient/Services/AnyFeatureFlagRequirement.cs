/*
 * Grants an authorization requirement when at least one of several feature flags is enabled; the
 * nested handler asks the app configuration service about each flag in the order given.
 */
using Microsoft.AspNetCore.Authorization;

namespace Selrodex.UnifiedClient.Services;

public class AnyFeatureFlagRequirement : IAuthorizationRequirement
{
    public string[] FeatureFlags { get; set; }

    public AnyFeatureFlagRequirement(params string[] featureFlags)
    {
        this.FeatureFlags = featureFlags;
    }

    public class AnyFeatureFlagAuthorizationHandler : AuthorizationHandler<AnyFeatureFlagRequirement>
    {
        private readonly IAppConfigurationService appConfigurationService;

        public AnyFeatureFlagAuthorizationHandler(IAppConfigurationService appConfigurationService)
        {
            this.appConfigurationService = appConfigurationService;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, AnyFeatureFlagRequirement requirement)
        {
            // The loop stops at the first enabled flag, so later flags are not queried. An empty
            // array never succeeds, which leaves the requirement unmet unless another handler
            // satisfies it.
            foreach (var featureFlag in requirement.FeatureFlags)
            {
                if (await appConfigurationService.IsEnabledAsync(featureFlag))
                {
                    context.Succeed(requirement);
                    break;
                }
            }
        }
    }
}
