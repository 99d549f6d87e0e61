using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Identity;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services;

public class IdentityService : ServiceBase, IIdentityService, IAccessTokenProvider, IRecipient<IdentityMessage>
{
    private const string Context = $"{nameof(IdentityService)}";

    private readonly IAuthenticationService _authenticatorService;
    private readonly IStateManager _stateManager;

    public IReadOnlyList<Identity> Identities => _identities.AsReadOnly();
    private readonly List<Identity> _identities = new List<Identity>();

    public IdentityService(IAuthenticationService authenticatorService, IStateManager stateManager, IBaseServices baseServices)
        : base(baseServices)
    {
        _authenticatorService = authenticatorService;
        _stateManager = stateManager;

        Initialization = InitializeAsync();
        
        MessengerService.Register(this);
    }
    
    /// <summary>
    /// Gets whether the identity for the specified type is both Authenticated and Authorized.
    /// </summary>
    /// <param name="type">The type of identity to check.</param>
    /// <returns>True if the identity is Authenticated and Authorized.</returns>
    public bool IsAuthorized(IdentityType type)
    {
        return GetIdentity(type)?.Authorized ?? false;
    }

    /// <summary>
    /// Gets whether the identity for the specified type is Authenticated.
    /// </summary>
    /// <param name="type">The type of identity to check.</param>
    /// <returns>True if the identity is Authenticated.</returns>
    public bool IsAuthenticated(IdentityType type)
    {
        return GetIdentity(type)?.Authenticated ?? false;
    }

    /// <summary>
    /// Gets whether the identity for the specified type is Authorized for the specified scopes.
    /// </summary>
    /// <param name="type">The type of identity to check.</param>
    /// <param name="scopes">The list of scopes is being authorized against.</param>
    /// <returns>True if the identity is Authorized for the specified scopes.</returns>
    public bool IsAuthorizedForScopes(IdentityType type, params string[] scopes)
    {
        var identity = GetIdentity(type);

        return (identity?.Authorized ?? false) && scopes.All(scope => identity.Scopes.Contains(scope));
    }

    /// <summary>
    /// Starts the authorization OpenId Connect flow for the identity of the specified type.
    /// </summary>
    /// <param name="type">The type of identity to start the authorization flow for.</param>
    public async Task StartAuthorizationAsync(IdentityType type)
    {
        var identity = GetIdentity(type);
        if (identity is { Authenticated: false, Authorized: false })
        {
            await _authenticatorService.StartAuthorizationAsync(identity.Idp);
        }
    }
    
    /// <summary>
    /// Starts the revocation OpenId Connect flow for the identity of the specified type.
    /// </summary>
    /// <param name="type">The type of identity to start the revocation flow for.</param>
    public async Task StartRevocationAsync(IdentityType type)
    {
        var identity = GetIdentity(type);
        if (identity is not null)
        {
            if (identity.Authenticated || identity.Authorized)
            {
                await _authenticatorService.StartRevocationAsync(identity.Idp, identity.IdentityToken);
            }
        }
    }
    
    /// <summary>
    /// Gets the current access token for the identity of the specified type.
    /// </summary>
    /// <param name="type">The type of identity.</param>
    /// <returns>A <see cref="Task{String}"/> containing the asynchronous operation.</returns>
    public async Task<string> GetAccessTokenAsync(IdentityType type)
    {
        await RefreshIdentityIfExpired(type);
        
        return GetIdentity(type)?.AccessToken ?? string.Empty;
    }
    
    /// <summary>
    /// Called when a <see cref="IdentityMessage"/> is received.
    /// </summary>
    /// <param name="message">The message containing Identity update information.</param>
    public async void Receive(IdentityMessage message)
    {
        await SerializedMessageHandler(async () =>
        {
            var identityType = message.Identity.Idp.Type;
            if (identityType != IdentityType.Unknown)
            {
                switch (message.Type)
                {
                    case IdentityMessageType.Authorized:
                    case IdentityMessageType.Refreshed:
                        var identity = new Identity(message.Identity) { Idp = GetDefaultIdpSettings(identityType) };

                        await UpdateIdentityAsync(identityType, identity);
                        break;

                    case IdentityMessageType.Revoked:
                        await ResetIdentityAsync(identityType);
                        break;
                }
            }
        });
    }
    
    private async Task RefreshIdentityIfExpired(IdentityType type)
    {
        var identity = GetIdentity(type);
        if (identity is not null)
        {
            if (identity.Authenticated || identity.Authorized)
            {
                if (identity.AccessTokenExpired)
                {
                    await _authenticatorService.StartRefreshIdentityAsync(identity);
                }
            }
        }
    }

    private async Task InitializeAsync()
    {
        _identities.Clear();

        var savedIdentities = await GetSavedIdentities();
        if (savedIdentities is not null && savedIdentities.Any())
        {
            _identities.AddRange(savedIdentities);
        }
        else
        {
            _identities.Insert((int)IdentityType.Flow, new Identity { Idp = GetDefaultIdpSettings(IdentityType.Flow) });
            _identities.Insert((int)IdentityType.Microsoft, new Identity { Idp = GetDefaultIdpSettings(IdentityType.Microsoft) });
            await SaveIdentities();
        }
    }

    private async Task SaveIdentities()
    {
        await _stateManager.SetItemAsync("List", _identities, Context, default);
        OnPropertyChanged(nameof(Identities));
    }
    
    private async Task<List<Identity>?> GetSavedIdentities()
    {
        return await _stateManager.GetItemAsync<List<Identity>?>("List", default, Context, default);
    }
    
    private async Task ResetIdentityAsync(IdentityType type)
    {
        var identity = new Identity { Idp = GetDefaultIdpSettings(type) };

        _identities[(int)type] = identity;
        await SaveIdentities();
    }

    private async Task UpdateIdentityAsync(IdentityType type, Identity identity)
    {
        _identities[(int)type] = identity;
        await SaveIdentities();
    }
    
    private Identity? GetIdentity(IdentityType type)
    {
        try
        {
            return _identities[(int)type];
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Returns the default identity settings based on the identity type.
    /// </summary>
    private IdpSettings GetDefaultIdpSettings(IdentityType type)
    {
        switch (type)
        {
            case IdentityType.Flow:
                return SettingsProvider.IdentityServiceSettings.FlowIdpSettings;

            case IdentityType.Microsoft:
                return SettingsProvider.IdentityServiceSettings.MicrosoftIdpSettings;
        }

        throw new InvalidOperationException();
    }
}
