/*
 * Notification codes an app integration service can raise: an authorization failure, a failed file
 * fetch or a network error.
 */
using System.Diagnostics.Contracts;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.Services.Services.Apps;

public enum AppIntegrationNotificationCode
{
    AuthorizationError,
    ErrorGettingFile,
    NetworkError
}
