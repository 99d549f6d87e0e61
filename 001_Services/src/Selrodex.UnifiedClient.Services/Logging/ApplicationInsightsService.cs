using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Console = System.Console;

namespace Selrodex.UnifiedClient.Services;

/// <inheritdoc cref="IApplicationInsightsService" />
public class ApplicationInsightsService : ServiceBase, IApplicationInsightsService, IRecipient<LoginMessage>, IRecipient<AppConfigurationMessage>
{
    private readonly bool _enabled;
    private readonly IApplicationInsightsProvider _applicationInsightsProvider;

    /// <summary>
    /// Returns true if started and ready for tracing, false otherwise
    /// </summary>
    public bool HasApplicationInsights { get; private set; }


    /// <summary>
    /// Gets or sets the Session Identifier for current Authenticated User
    /// </summary>
    public string SessionId { get; set; } = string.Empty;


    /// <summary>
    /// Gets or sets the Customers Tenant Identifier for current Authenticated User
    /// </summary>
    public string TenantId { get; set; } = string.Empty;

    private string _connectionString = string.Empty;

    ///<inheritdoc/>
    public ApplicationInsightsService(IBaseServices baseServices, IApplicationInsightsProvider applicationInsightsProvider, bool enabled = true)
        : base(baseServices)
    {
        this._applicationInsightsProvider = applicationInsightsProvider;
        this._enabled = enabled;
        this.MessengerService.RegisterAll(this);
    }

    ///<inheritdoc/>
    public void Receive(LoginMessage message)
    {
        if (message.Type == LoginMessageType.LoggedIn)
        {
            this.SessionId = message.User?.SessionId ?? string.Empty;
            this.TenantId = message.User?.TenantId ?? string.Empty;
        }
    }

    ///<inheritdoc/>
    public async void Receive(AppConfigurationMessage message)
    {
        if (!this._enabled)
        {
            return;
        }

        if (_connectionString != SettingsProvider.LoggingSettings.ApplicationInsights.ConnectionString && !this.HasApplicationInsights)
        {
            _connectionString = SettingsProvider.LoggingSettings.ApplicationInsights.ConnectionString;
            if (!string.IsNullOrEmpty(_connectionString))
            {
                // Start Application Insights JavaScript SDK the first time to get buffered events
                try
                {
                    await this._applicationInsightsProvider.StartApplicationInsights(_connectionString);
                    this.HasApplicationInsights = true;
                }
                catch (Exception ex)
                {
                    // swallow as will still work in native version (just less offline support)
                    // and we don't want to stop the process
                    Console.WriteLine($"Receive - failed to start ApplicationInsights: {ex.Message}");
                }
            }
        }
        if (!this.HasApplicationInsights)
        {
            return;
        }
        if (this.SessionId.IsNullOrEmpty() && this.TenantId.IsNullOrEmpty())
        {
            return;
        }

        try
        {
            await this._applicationInsightsProvider.SetAuthenticatedUserContext(this.SessionId, this.TenantId);
        }
        catch (Exception e)
        {
            // swallow as will still work in native version (just less offline support)
            // and we don't want to stop the process
            Console.WriteLine($"Receive - failed to start setup UserContext: {e.Message}");
        }
    }

    /// <inheritdoc/>
    public void Log<TState>(string loggerName, LogLevel logLevel, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        ApplicationInsightsSeverityLevel severityLevel = ToSeverityLevel(logLevel);
        string message = formatter(state, exception);

        if (this.HasApplicationInsights)
        {
            Trace(message, severityLevel);
        }
    }

    private static ApplicationInsightsSeverityLevel ToSeverityLevel(LogLevel logLevel)
    {
        return logLevel switch
        {
            LogLevel.Trace => ApplicationInsightsSeverityLevel.Verbose,
            LogLevel.Debug => ApplicationInsightsSeverityLevel.Verbose,
            LogLevel.Information => ApplicationInsightsSeverityLevel.Information,
            LogLevel.Warning => ApplicationInsightsSeverityLevel.Warning,
            LogLevel.Error => ApplicationInsightsSeverityLevel.Error,
            LogLevel.Critical => ApplicationInsightsSeverityLevel.Critical,
            _ => ApplicationInsightsSeverityLevel.Verbose
        };
    }

    private void Trace(string message, ApplicationInsightsSeverityLevel severityLevel)
    {
        try
        {
            _applicationInsightsProvider.Trace(message, severityLevel);
        }
        catch (Exception ex)
        {
            // don't disturb user if there is a problem
            Console.WriteLine($"Trace: {ex.Message}");
        }
    }
}
