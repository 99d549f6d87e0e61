/*
 * Probes the root of one named HTTP client's base address and turns the outcome into a health
 * result. Every unhealthy case uses the failure status from the registration.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Checks that the API behind a named HTTP client answers: any answer below 500 is healthy.</summary>
public class ApiHealthCheck : IHealthCheck
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _httpClientName;

    public ApiHealthCheck(IHttpClientFactory httpClientFactory, string httpClientName)
    {
        _httpClientFactory = httpClientFactory;
        _httpClientName = httpClientName;
    }

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        var httpClient = _httpClientFactory.CreateClient(_httpClientName);
        // This check comes first because a GET on an empty relative URI with no base address
        // throws InvalidOperationException, and the catch below does not handle that.
        if (httpClient.BaseAddress is null)
        {
            return new HealthCheckResult(context.Registration.FailureStatus, $"{_httpClientName} has no address configured.");
        }

        try
        {
            using var response = await httpClient.GetAsync(string.Empty, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            var statusCode = (int)response.StatusCode;
            // For example, a 404 gives Healthy with a message naming 404, while a 503 gives the
            // registration's failure status.
            return statusCode < 500
                ? HealthCheckResult.Healthy($"{httpClient.BaseAddress} answered {statusCode}.")
                : new HealthCheckResult(context.Registration.FailureStatus, $"{httpClient.BaseAddress} answered {statusCode}.");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Timeouts surface as TaskCanceledException. So a timeout, like cancellation of the
            // caller's token, ends as a failed result instead of an exception.
            return new HealthCheckResult(context.Registration.FailureStatus, exception: ex);
        }
    }
}
