/*
 * Payload for a knowledge action drawer event. Besides the open flag, it carries the item type,
 * the collection id, the action context, an untyped item context, the selected contacts, and
 * dialog and video flags. Every constructor parameter except isOpen is optional, so a close event
 * can be raised with just false.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.SharedUI
{
    public class KnowledgeActionDrawerEventArgs : DrawerEventArgs
    {
        /// <summary>
        /// These initializers are always overwritten by the constructor, whose parameter defaults
        /// match them: None, empty string, None, null and false.
        /// </summary>
        public KnowledgeItemTypeDM KnowledgeItemType { get; set; } = KnowledgeItemTypeDM.None;
        public string KnowledgeCollectionId { get; set; } = string.Empty;
        public KnowledgeActionContext KnowledgeActionContext { get; set; } = KnowledgeActionContext.None;
        /// <summary>
        /// Typed as object, so readers must cast it before using it.
        /// </summary>
        public object ItemContext { get; set; }
        public List<ContactDM> SelectedContacts { get; set; }
        public bool IsDialogActive { get; set; } = false;
        public bool WithVideo { get; set; } = false;

        public KnowledgeActionDrawerEventArgs(bool isOpen, KnowledgeItemTypeDM knowledgeItemType = KnowledgeItemTypeDM.None, object itemContext = null, string knowledgeCollectionId = "", KnowledgeActionContext knowledgeActionContext = KnowledgeActionContext.None, List<ContactDM> selectedContacts = null, bool isDialogActive = false, bool withVideo = false) : base(isOpen)
        {
            KnowledgeItemType = knowledgeItemType;
            KnowledgeCollectionId = knowledgeCollectionId;
            KnowledgeActionContext = knowledgeActionContext;
            ItemContext = itemContext;
            SelectedContacts = selectedContacts;
            IsDialogActive = isDialogActive;
            WithVideo = withVideo;
        }
    }
}
