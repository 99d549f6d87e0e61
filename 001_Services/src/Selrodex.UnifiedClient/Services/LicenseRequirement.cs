/*
 * Authorization requirement that carries a license name and an optional feature flag. The nested
 * handler passes both to the app configuration service's license check and succeeds only when that
 * check returns true.
 */
using Microsoft.AspNetCore.Authorization;

namespace Selrodex.UnifiedClient.Services;

public class LicenseRequirement : IAuthorizationRequirement
{
    public string License { get; set; }
    public string? FeatureFlag { get; set; }

    public LicenseRequirement(string license, string? featureFlag = null)
    {
        this.License = license;
        // Null means no flag was given; how a null or set flag affects the check is decided by
        // HasLicenseAsync.
        this.FeatureFlag = featureFlag;
    }

    public class LicenseAuthorizationHandler : AuthorizationHandler<LicenseRequirement>
    {
        private readonly IAppConfigurationService appConfigurationService;

        public LicenseAuthorizationHandler(IAppConfigurationService appConfigurationService)
        {
            this.appConfigurationService = appConfigurationService;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, LicenseRequirement requirement)
        {
            if (await appConfigurationService.HasLicenseAsync(requirement.License, requirement.FeatureFlag))
            {
                context.Succeed(requirement);
            }
        }
    }
}
