/*
 * Contract implemented by AnalyticsWebProvider. A caller gets a PowerBIClient, then passes it to
 * find a profile or workspace, list reports and dashboards, and create embed tokens. Cancel stops
 * pending calls and clears AccessToken, and GetDatabaseReportsAsync needs no client.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;

namespace Selrodex.UnifiedClient.Services;

public interface IAnalyticsProvider
{
    string AccessToken { get; }

    bool IsCancelled { get; }

    void Cancel();

    Task<PowerBIClient?> GetClientAsync(string powerBIUrl);

    Task<ServicePrincipalProfile?> GetProfileAsync(PowerBIClient client, string profileName);

    Task<Group?> GetWorkspaceAsync(PowerBIClient client, string workspaceName);

    Task<Reports?> GetReportsAsync(PowerBIClient client, Group workspace);

    Task<Dashboards?> GetDashboardsAsync(PowerBIClient client, Group workspace);

    Task<EmbedToken?> GetReportEmbedTokenAsync(PowerBIClient client, Report report, Group workspace, string username);

    Task<EmbedToken?> GetDashboardEmbedTokenAsync(PowerBIClient client, Dashboard dashboard, Group workspace, string username);

    Task<List<string>?> GetDatabaseReportsAsync(string environment, string reportType);
}
