/*
 * Authorization requirement satisfied when one named feature flag is enabled, checked by the
 * nested handler through the app configuration service.
 */
using Microsoft.AspNetCore.Authorization;

namespace Selrodex.UnifiedClient.Services;

public class FeatureFlagRequirement : IAuthorizationRequirement
{
    public string FeatureFlag { get; set; }

    public FeatureFlagRequirement(string featureFlag)
    {
        this.FeatureFlag = featureFlag;
    }

    public class FeatureFlagAuthorizationHandler : AuthorizationHandler<FeatureFlagRequirement>
    {
        private readonly IAppConfigurationService appConfigurationService;

        public FeatureFlagAuthorizationHandler(IAppConfigurationService appConfigurationService)
        {
            this.appConfigurationService = appConfigurationService;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, FeatureFlagRequirement requirement)
        {
            // When the flag is off the handler neither succeeds nor fails, so the requirement
            // stays unmet unless another handler satisfies it.
            if (await appConfigurationService.IsEnabledAsync(requirement.FeatureFlag))
            {
                context.Succeed(requirement);
            }
        }
    }
}
