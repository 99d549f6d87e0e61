/*
 * Holds the per-item result of a collection operation: a result code, the item type, a reference
 * id, a file name and the collection id. Its string properties have no defaults and are null until
 * set.
 */
using Humanizer;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class KCItemResultDM
    {
        public KCItemResultCodeDM Result { get; set; }
        public KnowledgeItemTypeDM ItemType { get; set; }
        public string ItemReferenceId { get; set; }
        public string FileName { get; set; }
        public string CollectionId { get; set; }
    }
}
