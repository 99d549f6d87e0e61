/*
 * Event data carrying a NewCollectionId string, which is empty unless set.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class KnowledgeCollectionsEventArgs : EventArgs
    {
        public string NewCollectionId { get; set; } = string.Empty;
    }
}
