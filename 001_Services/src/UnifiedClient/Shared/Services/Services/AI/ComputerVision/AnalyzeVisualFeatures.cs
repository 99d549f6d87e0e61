/*
 * Visual features that can be requested from an image analysis.
 */
namespace Selrodex.UnifiedClient.Services.Services.AI.ComputerVision;

public enum AnalyzeVisualFeatures
{
    Description,
    Tags,
    Objects
}
