/*
 * Bundles a message type, an image reference and an analysis, with an optional knowledge
 * collection id and location that default to null. Every value is set once in the constructor and
 * is read-only afterwards.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.Camera;

namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision
{
    public class CVImageMessage
    {
        public CVImageMessage(CVImageMessageType type, JSImageReference jsImageReference, CVAnalysis analysis, string knowledgeCollectionId = null, GeoCoordinate location = null)
        {
            Type = type;
            JSImageReference = jsImageReference;
            Analysis = analysis;
            KnowledgeCollectionId = knowledgeCollectionId;
            Location = location;
        }

        public CVImageMessageType Type { get; }
        public JSImageReference JSImageReference { get; }
        public CVAnalysis Analysis { get; }
        public string KnowledgeCollectionId { get; }
        public GeoCoordinate Location { get; }
    }
}
