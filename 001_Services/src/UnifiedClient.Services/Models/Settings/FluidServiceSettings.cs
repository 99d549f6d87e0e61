using System;
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings;

/// <summary>
/// Represents settings for the Fluid service.
/// </summary>
public class FluidServiceSettings
{
    /// <summary>
    /// Gets or initializes the type of the configuration.
    /// </summary>
    public string Type { get; init; } = string.Empty;

    /// <summary>
    /// Gets the configuration for the insecure token provider.
    /// </summary>
    public FluidServiceInsecureTokenProvider InsecureTokenProvider { get; } = new();

    /// <summary>
    /// Gets the configuration for the token provider endpoint.
    /// </summary>
    public FluidServiceTokenProviderEndpoint TokenProviderEndpoint { get; } = new();

    /// <summary>
    /// Gets the configuration for the call container maps endpoint.
    /// </summary>
    public CallContainerMapsEndpoint CallContainerMapsEndpoint { get; } = new();

    /// <summary>
    /// Gets or initializes the endpoint for the Fluid service.
    /// </summary>
    public string Endpoint { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the tenant ID for the Fluid service.
    /// </summary>
    public string TenantId { get; init; } = string.Empty;
}

/// <summary>
/// Represents configuration settings for the insecure token provider used by the Fluid service.
/// </summary>
public class FluidServiceInsecureTokenProvider
{
    /// <summary>
    /// Gets or initializes a value indicating whether the insecure token provider is enabled.
    /// </summary>
    public bool Enabled { get; init; }

    /// <summary>
    /// Gets or initializes the tenant key for the insecure token provider.
    /// </summary>
    public string Key { get; init; } = string.Empty;
}

/// <summary>
/// Represents the endpoint configuration for the Fluid service token provider.
/// </summary>
public class FluidServiceTokenProviderEndpoint
{
    /// <summary>
    /// Gets or initializes the URL of the Fluid service token provider.
    /// </summary>
    public string Url { get; init; } = string.Empty;
}

/// <summary>
/// Represents the endpoint configuration for fetching call container maps.
/// </summary>
public class CallContainerMapsEndpoint
{
    /// <summary>
    /// Gets or initializes the URL of the endpoint to fetch call container maps.
    /// </summary>
    public string Url { get; init; } = string.Empty;
}
