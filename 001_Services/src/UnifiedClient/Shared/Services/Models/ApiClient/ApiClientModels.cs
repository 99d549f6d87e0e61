/*
 * Enumerations for API client management: the OAuth grant type a client uses and the notification
 * codes its service raises.
 */
using System.Net.Http;

namespace Selrodex.UnifiedClient.Services.Models.ApiClient
{
    public enum ApiClientGrantType
    {
        AuthorizationCode,
        ClientCredentials
    }

    public enum ApiClientNotificationCode
    {
        GetClientError,
        SaveClientError,
        DeleteClientError,
        CreateSecretError,
        DeleteSecretError,
        SecretReminder
    }
}
