/*
 * Presents one API client from IApiClientService for editing, located by LocalId. The constructor
 * copies the matching service client into observable properties through Update. It copies again
 * whenever the service's Clients collection changes and that client's LastUpdated differs from the
 * last one copied, so unrelated changes leave local edits in place. Grant types are shown as
 * labels and converted to and from ApiClientGrantType through GrantTypeOptions. SaveAsync sends
 * the current fields to the service, and DeleteAsync passes the LocalId.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Humanizer;
using Selrodex.UnifiedClient.Services.Models.ApiClient;
using Selrodex.UnifiedClient.Services.Services.ApiClient;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.IdentityModel.Tokens;
using System.Data;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient;

using ApiClient = Selrodex.UnifiedClient.Services.Models.ApiClient.ApiClient;

public partial class ApiClientViewModel : ViewModelBase, IApiClientViewModel
{
    public DateTimeOffset LastUpdated { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Maps each display label to its grant type; Update looks up labels by value and the other
    /// members look up values by label.
    /// </summary>
    public Dictionary<string, ApiClientGrantType> GrantTypeOptions { get; } = new Dictionary<string, ApiClientGrantType>
    {
        {"Authorization Code", ApiClientGrantType.AuthorizationCode },
        {"Client Credentials", ApiClientGrantType.ClientCredentials }
    };

    public ApiClientViewModel(IApiClientService apiClientService, string localId)
    {
        _apiClientService = apiClientService;
        LocalId = localId;
        Secrets = new ApiClientSecretListViewModel(apiClientService, localId);
        Update(RemoteClient);
        // Skips when the client is gone or has the same LastUpdated, so a refresh only overwrites
        // the fields when the service holds a different version.
        _apiClientService.RegisterPropertyChangedCallback(nameof(_apiClientService.Clients), () =>
        {
            var client = RemoteClient;
            if (client is null || client.LastUpdated == LastUpdated)
            {
                return;
            }
            Update(client);
        });
        // One-way binding, so the view's busy state follows the service and never writes back to
        // it.
        this.Bind(x => x.IsBusy, apiClientService, x => x.IsBusy, BindingMode.OneWay);
    }

    private readonly IApiClientService _apiClientService;
    private ApiClient? RemoteClient => _apiClientService.Clients.Find(x => x.LocalId == LocalId);

    private void Update(ApiClient client)
    {
        // A null Id becomes empty, which makes IsCreateEnabled true for a client not yet saved.
        Id = client.Id ?? string.Empty;
        Name = client.Name;
        Description = client.Description;
        RequirePkce = client.RequirePkce ?? default;
        // Reverse lookup from enum to label, e.g. ClientCredentials becomes "Client Credentials".
        GrantTypes = client.AllowedGrantTypes.Select(x => GrantTypeOptions.FirstOrDefault(y => y.Value == x).Key).ToList();
        PostLogoutRedirectUrls = client.PostLogoutRedirectUris.Select(x => new Url() { Value = x }).ToList();
        RedirectUrls = client.RedirectUris.Select(x => new Url() { Value = x }).ToList();
        LastUpdated = client.LastUpdated;
    }

    public string LocalId { get; private set; }
    public IApiClientSecretListViewModel Secrets { get; private set; }

    /// <summary>
    /// True only when this is an existing client, a service client with the same Id exists, and at
    /// least one edited field differs from it.
    /// </summary>
    public bool IsUpdateEnabled
    {
        get
        {
            if (IsCreateEnabled)
            {
                return false;
            }
            var client = _apiClientService.Clients.Find(x => x.Id == Id);
            if (client == null)
            {
                return false;
            }
            if (client.Name != Name)
            {
                return true;
            }
            if (client.Description != Description)
            {
                return true;
            }
            if (client.RequirePkce != RequirePkce)
            {
                return true;
            }
            // SequenceEqual is order-sensitive, so selecting the same grant types in another order
            // also counts as a change.
            if (!client.AllowedGrantTypes.SequenceEqual(GrantTypes.Select(x => GrantTypeOptions[x]).ToList()))
            {
                return true;
            }
            if (!client.RedirectUris.SequenceEqual(RedirectUrls.Select(x => x.Value)))
            {
                return true;
            }
            if (!client.PostLogoutRedirectUris.SequenceEqual(PostLogoutRedirectUrls.Select(x => x.Value)))
            {
                return true;
            }
            return false;
        }
    }

    public bool IsCreateEnabled => Id.IsNullOrEmpty();

    /// <summary>
    /// True unless "Authorization Code" is among the selected labels.
    /// </summary>
    public bool IsRequirePkceDisabled => !GrantTypes.Select(x => GrantTypeOptions[x]).Contains(ApiClientGrantType.AuthorizationCode);

    [ObservableProperty]
    private bool requirePkce;


    [RelayCommand]
    public async Task SaveAsync()
    {
        // Builds a fresh ApiClient from the current fields and turns labels back into grant types
        // through GrantTypeOptions.
        await _apiClientService.SaveClient(new ApiClient()
        {
            LocalId = LocalId,
            Id = Id,
            Name = Name,
            Description = Description,
            RequirePkce = RequirePkce,
            AllowedGrantTypes = GrantTypes.Select(x => GrantTypeOptions[x]).ToList(),
            PostLogoutRedirectUris = PostLogoutRedirectUrls.Select(x => x.Value),
            RedirectUris = RedirectUrls.Select(x => x.Value)
        });
    }

    [RelayCommand]
    public async Task DeleteAsync()
    {
        await _apiClientService.DeleteClient(LocalId);
    }

    /// <summary>
    /// Holds one URL string in a settable Value, so each list entry can be edited.
    /// </summary>
    public class Url
    {
        public string Value { get; set; } = string.Empty;
    }

    [ObservableProperty]
    private string id = string.Empty;

    [ObservableProperty]
    private string name = string.Empty;

    [ObservableProperty]
    private string description = string.Empty;

    [ObservableProperty]
    List<Url> redirectUrls = new List<Url>();

    [ObservableProperty]
    List<Url> postLogoutRedirectUrls = new List<Url>();

    [ObservableProperty]
    IEnumerable<string> grantTypes = Array.Empty<string>();

    [ObservableProperty]
    List<string> scopes = new List<string>();

}
