/*
 * Forwards login state to a JavaScript usage-analytics module. The constructor loads the module
 * for this service and subscribes to LoginMessage. A LoggedIn message with a user serializes a
 * visitor and account description and passes it, with the configured key, to initializePendo; a
 * LoggedOut message calls clearSessionPendo. Both JS calls are skipped when the key is null or
 * empty.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.JS;

namespace Selrodex.UnifiedClient.Services;

public class UsageAnalyticsService : ServiceBase, IUsageAnalyticsService
{
    private readonly IJSModuleHelper _jsModule;

    public UsageAnalyticsService(IJSModuleHelper jsModuleHelper, IBaseServices baseServices) : base(baseServices)
    {
        _jsModule = jsModuleHelper;
        _jsModule.Initialize(GetType().Name, IJSModuleHelper.JSServiceModulePath);

        MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
    }

    public async Task InitializePendoAsync(string pendoConfig)
    {
        // The key is read from settings on each call rather than cached.
        var pendoKey = SettingsProvider.UsageAnalyticsServiceSettings.PendoKey;
        if (!string.IsNullOrEmpty(pendoKey))
        {
            await _jsModule.InvokeVoidAsync("initializePendo", pendoKey, pendoConfig);
        }
    }

    public async Task ClearSessionPendoAsync()
    {
        if (!string.IsNullOrEmpty(SettingsProvider.UsageAnalyticsServiceSettings.PendoKey))
        {
            await _jsModule.InvokeVoidAsync("clearSessionPendo");
        }
    }

    private async void HandleLoginMessage(object recipient, LoginMessage message)
    {
        // A LoggedIn message with a null user does nothing, and other message types are ignored.
        if (message.Type == LoginMessageType.LoggedIn && message.User != null)
        {
            // Produces JSON such as
            // {"visitor":{"id":..,"email":..},"account":{"id":..,"environment":..}}, with member
            // names kept as written.
            var config = JsonSerializer.Serialize(new
            {
                visitor = new { id = message.User.UserId, email = message.User.Email },
                account = new { id = message.User.TenantIdentifier, environment = SettingsProvider.UsageAnalyticsServiceSettings.Environment }
            });
            await InitializePendoAsync(config);
        }
        else if (message.Type == LoginMessageType.LoggedOut)
        {
            await ClearSessionPendoAsync();
        }
    }
}
