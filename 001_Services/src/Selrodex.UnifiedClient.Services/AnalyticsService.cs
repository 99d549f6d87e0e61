using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Analytics;
using Microsoft.Extensions.Logging;
using Microsoft.PowerBI.Api;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Selrodex.UnifiedClient.Services;
public partial class AnalyticsService : ServiceBase<AnalyticsNotificationCode>, IAnalyticsService
{
    private const string ProfileNamePrefix = "now";
    private const string AdminReportsType = "Admin";
    private const string IdaReportsType = "Ida";
    private readonly IAnalyticsProvider _analyticsProvider;
    private readonly ISettingsProvider _settingsProvider;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IAuthService _authService;
    private readonly ILogger<AnalyticsService> _logger;
    private bool _configured;
    [ObservableProperty]
    private bool isWorking;

    private string _lastAccessToken = string.Empty;

    private readonly PowerBIEmbeddableList allEmbeddables = new PowerBIEmbeddableList();

    [ObservableProperty]
    private PowerBIEmbeddableList embeddables = new PowerBIEmbeddableList();

    [ObservableProperty]
    private PowerBIEmbeddableList idaEmbeddables = new PowerBIEmbeddableList();

    public AnalyticsService(
        IAnalyticsProvider analyticsProvider,
        ISettingsProvider settingsProvider,
        ILogger<AnalyticsService> logger,
        IAppConfigurationService appConfigurationService,
        IAuthService authService,
        IBaseServices baseServices) : base(baseServices)
    {
        _analyticsProvider = analyticsProvider;
        _settingsProvider = settingsProvider;
        _logger = logger;
        _appConfigurationService = appConfigurationService;
        _authService = authService;
        RegisterEvents();
        logger.LogInformation("AnalyticsService: Power BI URL = {url}",
            settingsProvider.AnalyticsServiceSettings.PowerBIUrl);
        logger.LogInformation("AnalyticsService: Environment = {env}",
            settingsProvider.AnalyticsServiceSettings.Environment);
    }

    private void RegisterEvents()
    {
        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
    }

    private async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
    {
        if (!await _appConfigurationService.IsEnabledAsync("PowerBI"))
        {
            _logger.LogInformation("HandleLoginMessage: PowerBI Feature Flag is disabled. Skipping PowerBI initialization.");
            return;
        }

        if (appConfigMessage.Type == AppConfigurationMessageType.Configured)
        {
            _configured = _authService.User != null
                        && !string.IsNullOrEmpty(_authService.User.TenantIdentifier)
                        && !string.IsNullOrEmpty(_authService.User.Email);
            GetEmbeddablesInBackground();
        }
        else if (appConfigMessage.Type == AppConfigurationMessageType.Reset)
        {
            _configured = false;
            _analyticsProvider.Cancel();
            Embeddables = new PowerBIEmbeddableList();
            IdaEmbeddables = new PowerBIEmbeddableList();
        }
    }

    public void GetEmbeddablesInBackground()
    {
        Task.Run(GetEmbeddablesAsync);
    }

    public async Task GetEmbeddablesAsync()
    {
        if (_configured && _authService.User != null)
        {
            var pbiEmbeds = await GetEmbeddablesAsync(_authService.User, AdminReportsType);
            if (!_analyticsProvider.IsCancelled)
            {
                Embeddables = pbiEmbeds;
            }
        }
        else
        {
            Embeddables = new PowerBIEmbeddableList();
        }
    }

    public void GetIdaEmbeddablesInBackground()
    {
        Task.Run(GetIdaEmbeddablesAsync);
    }

    public async Task GetIdaEmbeddablesAsync()
    {
        if (_configured && _authService.User != null)
        {
            var pbiEmbeds = await GetEmbeddablesAsync(_authService.User, IdaReportsType);
            if (!_analyticsProvider.IsCancelled)
            {
                IdaEmbeddables = pbiEmbeds;
            }
        }
        else
        {
            IdaEmbeddables = new PowerBIEmbeddableList();
        }
    }

    private async Task<PowerBIEmbeddableList> GetEmbeddablesAsync(User user, string reportType)
    {
        IsWorking = true;
        PowerBIEmbeddableList list = new PowerBIEmbeddableList();
        try
        {
            PowerBIClient? client = await _analyticsProvider.GetClientAsync(_settingsProvider.AnalyticsServiceSettings.PowerBIUrl);

            if (client != null)
            {
                if (_analyticsProvider.AccessToken != _lastAccessToken || allEmbeddables.Count == 0)
                {
                    _lastAccessToken = _analyticsProvider.AccessToken;
                    allEmbeddables.Clear();
                    await GetEmbeddablesAsync(client, user, allEmbeddables);
                }
                list = await FilterEmbeddablesAsync(allEmbeddables, reportType);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetEmbeddablesAsync exception: {Message}", ex.Message);
            NotificationHelper.RaiseError(AnalyticsNotificationCode.ErrorGettingEmbeddables, ex: ex);
        }
        IsWorking = false;
        return list;
    }

    private async Task GetEmbeddablesAsync(PowerBIClient client, User user, PowerBIEmbeddableList list)
    {
        if (user != null
            && !string.IsNullOrEmpty(user.TenantIdentifier)
            && !string.IsNullOrEmpty(user.Email))
        {
            string environment = _settingsProvider.AnalyticsServiceSettings.Environment;
            string profileName = $"{ProfileNamePrefix}_{environment}_{user.TenantIdentifier.ToLower()}";
            var profile = await _analyticsProvider.GetProfileAsync(client, profileName);
            if (profile != null)
            {
                client.HttpClient.DefaultRequestHeaders.Add("X-PowerBI-profile-id", profile.Id.ToString());
                var workspace = await _analyticsProvider.GetWorkspaceAsync(client, profileName);
                if (workspace != null)
                {
                    await GetWorkspaceReportsAsync(client, workspace, user.Email, list);
                    await GetWorkspaceDashboardsAsync(client, workspace, user.Email, list);
                }
            }
        }
    }

    private async Task GetWorkspaceReportsAsync(PowerBIClient client, Microsoft.PowerBI.Api.Models.Group workspace,
        string username, PowerBIEmbeddableList list)
    {
        var powerBIReports = await _analyticsProvider.GetReportsAsync(client, workspace);
        if (powerBIReports != null)
        {
            foreach (var report in powerBIReports.Value)
            {
                try
                {
                    var token = await _analyticsProvider.GetReportEmbedTokenAsync(client, report, workspace, username);
                    if (token != null)
                    {
                        list.Add(new(report, token.Token));
                        _logger.LogInformation("GetWorkspaceReportsAsync: {name}", report.Name);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "GetWorkspaceReportsAsync exception getting embed token: {message}", ex.Message);
                }
            }
        }
    }

    private async Task GetWorkspaceDashboardsAsync(PowerBIClient client, Microsoft.PowerBI.Api.Models.Group workspace,
        string username, PowerBIEmbeddableList list)
    {
        var powerBIDashboards = await _analyticsProvider.GetDashboardsAsync(client, workspace);
        if (powerBIDashboards != null)
        {
            foreach (var dash in powerBIDashboards.Value)
            {
                try
                {
                    var token = await _analyticsProvider.GetDashboardEmbedTokenAsync(client, dash, workspace, username);
                    if (token != null)
                    {
                        list.Add(new(dash, token.Token));
                        _logger.LogInformation("GetWorkspaceDashboardsAsync: {name}", dash.DisplayName);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "GetWorkspaceDashboardsAsync exception getting embed token: {message}", ex.Message);
                }
            }
        }
    }

    private async Task<PowerBIEmbeddableList> FilterEmbeddablesAsync(PowerBIEmbeddableList list, string reportType)
    {
        List<string>? reportNames = await _analyticsProvider.GetDatabaseReportsAsync(
            _settingsProvider.AnalyticsServiceSettings.Environment, reportType);
        PowerBIEmbeddableList filteredList = new PowerBIEmbeddableList();
        if (reportNames != null)
        {
            foreach (PowerBIEmbeddable report in list.Where(r => reportNames.Contains(r.Name)))
            {
                filteredList.Add(report);
            }
        }
        return filteredList;
    }
}
