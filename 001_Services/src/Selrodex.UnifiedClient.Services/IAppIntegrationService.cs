/*
 * Publishes AppIntegration items in an ObservableCollection and raises
 * AppIntegrationNotificationCode notifications; GetAppIntegrations returns only a Task.
 */
using System.Collections.ObjectModel;
using Selrodex.UnifiedClient.Services.Models.Apps;
using Selrodex.UnifiedClient.Services.Services.Apps;

namespace Selrodex.UnifiedClient.Services;

public interface IAppIntegrationService : IServiceBase<AppIntegrationNotificationCode>
{
    ObservableCollection<AppIntegration> AppIntegrations { get; }

    Task GetAppIntegrations();
}
