/*
 * Chooses which contacts service callers get, switching between the V1 and V2 implementations when
 * app configuration messages arrive. Instance reads Type on every access, so code that keeps the
 * returned service should react to InstanceChanged or ContactsServiceConfiguredMessage. On a
 * Configured message, V2 is chosen only when the NewContactsApi feature is enabled and the client
 * credential token holds both listed Graph permissions. Any exception during those checks falls
 * back to V1, and Reset returns to V1.
 */
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.Services;

public class ContactsServiceSingleton : ServiceBase, IContactsServiceSingleton
{
    private readonly IVersion1ContactsService _V1Service;
    private readonly IVersion2ContactsService _V2Service;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IClientCredentialTokenProvider _accessTokenProvider;

    public IContactsService Instance => Type == ContactsServiceType.V1 ?  _V1Service : _V2Service;

    public ContactsServiceType Type { get; set; }

    public event EventHandler? InstanceChanged;

    public ContactsServiceSingleton(IVersion1ContactsService v1ContactsService, IVersion2ContactsService v2ContactsService, IAppConfigurationService appConfigurationService, IClientCredentialTokenProvider accessTokenProvider, IBaseServices baseServices) : base(baseServices)
    {
        _V1Service = v1ContactsService;
        _V2Service = v2ContactsService;
        _appConfigurationService = appConfigurationService;
        _accessTokenProvider = accessTokenProvider;
        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfiguredMessage);
    }

    private async void HandleAppConfiguredMessage(object sender, AppConfigurationMessage message)
    {
        var previousType = Type;
        if (message.Type == AppConfigurationMessageType.Configured)
        {
            // check permission
            bool enableNewContactsService;
            try
            {
                enableNewContactsService = await _appConfigurationService.IsEnabledAsync("NewContactsApi");

                if (enableNewContactsService)
                {
                    Uri audienceUrl = new (SettingsProvider.SearchServiceSettings.GraphUrl);
                    string graphScope = $"{audienceUrl.Scheme}://{audienceUrl.Host}/.default";

                    enableNewContactsService = enableNewContactsService && (await _accessTokenProvider.HasPermissionsAsync([graphScope], [ "GroupMember.Read.All", "User.ReadBasic.All"]));
                }
            }
            catch (Exception)
            {
                enableNewContactsService = false;
            }

            Type = enableNewContactsService ? ContactsServiceType.V2 : ContactsServiceType.V1;
        }
        else if (message.Type == AppConfigurationMessageType.Reset)
        {
            Type = ContactsServiceType.V1;
        }

        // Listeners are told when the type changes, and also on the first message handled even if
        // it is unchanged, so early subscribers learn the initial choice.
        if (previousType != Type || _firstLoad)
        {
            this.InstanceChanged?.Invoke(this, EventArgs.Empty);
            MessengerService.Send(new ContactsServiceConfiguredMessage() { Type = this.Type });
        }

        _firstLoad = false;
    }

    /// <summary>
    /// Cleared after the first message of any type, whether or not it was Configured or Reset.
    /// </summary>
    private bool _firstLoad = true;
}

public class ContactsServiceConfiguredMessage
{
    public ContactsServiceType Type { get; set; }
}
