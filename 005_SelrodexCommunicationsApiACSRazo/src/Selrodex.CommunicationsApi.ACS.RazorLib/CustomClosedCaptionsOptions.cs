namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Speech service access for custom closed captions: a token service (<see cref="AuthTokenClient"/>) or a subscription key, and the region.
/// </summary>
public record CustomClosedCaptionsOptions(AuthTokenClient? AuthTokenClient, string? SubscriptionKey, string Region, ServerTimestampClient? ServerTimestampClient)
{
    public CustomClosedCaptionsOptions() : this(null, null, string.Empty, null)
    {
    }

    public bool IsValid => !string.IsNullOrWhiteSpace(Region)
        && (AuthTokenClient is { HttpClient: not null } || !string.IsNullOrWhiteSpace(SubscriptionKey));
}
