using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.Auth;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.Services.Auth;

/// <summary>
/// Provides an implementation for obtaining access tokens for Microsoft Graph.
/// </summary>
public class ClientCredentialTokenProvider : IClientCredentialTokenProvider
{
    // We keep the HttpClient made from the factory here so that it is not disposed before it can be used.
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Instantiate a new ClientCredentialTokenProvider.
    /// </summary>
    /// <param name="httpClientFactory"></param>
    public ClientCredentialTokenProvider(IHttpClientFactory httpClientFactory)
    {
        // Create the HttpClient in the constructor for dependency injection, so that it will live as long as this service,
        // and will not be disposed even when the scope passed to it is disposed.
        _httpClient = httpClientFactory.CreateClient("AUTH_TOKEN_API");
    }
    
    /// <inheritdoc />
    public async Task<string> GetAccessTokenAsync(string[] scopes, string? userToken = null)
    {
        var webApiTokenRequest = new ClientCredentialTokenRequest {Scopes = scopes};
        
        if (!userToken.IsNullOrEmpty())
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken);
        }
        
        using var response = await _httpClient.PostAsJsonAsync("api/tokens/entraclient/token", webApiTokenRequest);
        if (response.IsSuccessStatusCode)
        {
            var token = await response.Content.ReadAsStringAsync();
            return token;
        }
        
        // This is for the Login Page to know that the token did not get retrieved.
        throw new HttpRequestException($"Could not retrieve token. Error: {response.StatusCode}");
    }

    /// <inheritdoc />
    public async Task<bool> HasPermissionsAsync(string[] scopes, string[] permissions, string? userToken = null)
    {
        var token = await GetAccessTokenAsync(scopes, userToken);
        return TokenHasPermissions(token, permissions);
    }

    /// <summary>
    /// This method parses the roles from a raw token string.
    /// </summary>
    /// <param name="token"></param>
    public static List<string>? GetPermissionsFromToken(string token)
    {
        var tokenHandler = new JwtSecurityToken(token);

        var rolesValue = tokenHandler.Payload.FirstOrDefault(kvp => kvp.Key == "roles").Value?.ToString();
        if (rolesValue is not null)
        {
            var roles = JsonSerializer.Deserialize<List<string>>(rolesValue);
            return roles;
        }
        
        return null;
    }
    
    /// <summary>
    /// This method checks if an access token has a certain permission(role).
    /// </summary>
    /// <param name="token"></param>
    /// <param name="permissions"></param>
    public static bool TokenHasPermissions(string token, params string[] permissions)
    {
        var tokenPermissions = GetPermissionsFromToken(token);
        return tokenPermissions is not null && Array.TrueForAll(permissions, tokenPermissions.Contains);
    }
}
