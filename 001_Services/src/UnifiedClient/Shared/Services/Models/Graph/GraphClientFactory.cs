/*
 * Contract for obtaining a Microsoft Graph SDK client, chosen by a ClientType value that is either
 * UserCredential or ClientCredendial.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Logging;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Services.Services;
using Selrodex.UnifiedClient.Services.Services.AI;
using Selrodex.UnifiedClient.Services.Services.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Services.Apps;
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

public interface IGraphServiceClientFactory
{
    GraphServiceClient GetClient(ClientType type);

    /// <summary>
    /// Nested in the interface, so callers write
    /// IGraphServiceClientFactory.ClientType.UserCredential or
    /// IGraphServiceClientFactory.ClientType.ClientCredendial.
    /// </summary>
    public enum ClientType
    {
        UserCredential,
        ClientCredendial
    }
}
