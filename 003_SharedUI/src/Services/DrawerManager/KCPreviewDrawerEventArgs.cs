/*
 * Carries a preview drawer's open flag plus a KnowledgeCollectionDM item and a dialog-active flag,
 * which default to null and false so a close event can pass only isOpen.
 */
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI
{
    public class KCPreviewDrawerEventArgs : DrawerEventArgs
    {
        public KnowledgeCollectionDM KnowledgeCollectionItem { get; set; }
        public bool IsDialogActive { get; set; } = false;
        public KCPreviewDrawerEventArgs(bool isOpen, KnowledgeCollectionDM knowledgeCollectionItem = null, bool isDialogActive = false) : base(isOpen)
        {
            KnowledgeCollectionItem = knowledgeCollectionItem;
            IsDialogActive = isDialogActive;
        }
    }
}
