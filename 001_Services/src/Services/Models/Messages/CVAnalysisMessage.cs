/*
 * Carries a message type with an analysis, an image item and an optional image reference id that
 * defaults to null. Every property has a public setter, so handlers can change them after
 * construction, and each reference may be null.
 */
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class CVAnalysisMessage
    {
        public CVAnalysisMessage(CVAnalysisMessageType type, CVAnalysis analysis, ImageKnowledgeItem image, string imageReferenceId = null)
        {
            Type = type;
            Analysis = analysis;
            Image = image;
            ImageReferenceId = imageReferenceId;
        }

        public CVAnalysisMessageType Type { get; set; }

        public CVAnalysis? Analysis { get; set; }

        public ImageKnowledgeItem? Image { get; set; }

        public string? ImageReferenceId { get; set; }
    }
}
