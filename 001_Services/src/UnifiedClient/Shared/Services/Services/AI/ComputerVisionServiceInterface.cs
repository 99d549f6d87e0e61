/*
 * Contract for the computer vision service and its notification codes. It reports whether analysis
 * is enabled, holds the latest analysis and image knowledge item, and analyses raw bytes or a
 * JavaScript image reference; every call can be cancelled.
 */
using System.Text.Json.Serialization;
using Azure;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

namespace Selrodex.UnifiedClient.Services.Services.AI;

public enum ComputerVisionNotificationCode
{
    InvalidImageUrl,
    ErrorGettingVisionResults,
    InvalidImageData
}

public interface IComputerVisionService :
    IServiceBase<ComputerVisionNotificationCode>
{
    bool CVEnabled { get; }
    CVAnalysis Analysis { get; }
    ImageKnowledgeItem ImageKnowledgeItem { get; }

    /// <summary>
    /// Returns raw VisionResults, whereas the Analyse methods return a CVAnalysis.
    /// </summary>
    Task<VisionResults> GetVisionResultsAsync(byte[] imageData, CancellationToken ct);
    Task<CVAnalysis> AnalyseImageReferenceAsync(JSImageReference jsImageReference, CancellationToken ct);
    Task<CVAnalysis> AnalyseImageDataAsync(byte[] imageData, CancellationToken ct, bool update = false);
    void ClearAnalysis();
}
