/*
 * Contract for the provider call that takes an endpoint URL and image bytes and returns vision
 * results, with cancellation.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

namespace Selrodex.UnifiedClient.Services.Services.AI;

public interface IComputerVisionWebProvider
{
    Task<VisionResults> GetVisionResultsAsync(string url, byte[] imageData, CancellationToken ct);
}
