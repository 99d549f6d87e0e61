using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Provides feature flag values to be accessed by a service
/// </summary>
public interface IFeatureFlagProvider
{
    /// <summary>
    /// Get an Asynchronous key-value collection of all featuer flags and thier status
    /// </summary>
    /// <returns>key-value array of all feature flag keys and values</returns>
    Task<Dictionary<string, bool>> GetAllFeatureFlagsAsync();

    /// <summary>
    /// Simply check whether a particular feature flag is enabled or not.
    /// </summary>
    /// <param name="feature">The name of the feature flag to look up</param>
    /// <returns>True if feature flag is enabled. False otherwise.</returns>
    Task<bool> IsEnabledAsync(string feature);
}
