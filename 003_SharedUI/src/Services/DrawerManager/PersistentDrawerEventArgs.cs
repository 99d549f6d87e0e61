/*
 * Drawer payload whose open flag is derived from its content: any value other than
 * PersistentDrawerContent.None counts as open, so the parameterless constructor describes a closed
 * drawer, and a ChatDrawerEventArgs can optionally be attached.
 */
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI
{
    public class PersistentDrawerEventArgs : DrawerEventArgs
    {
        public PersistentDrawerContent Content { get; set; }
        public ChatDrawerEventArgs ChatDrawerEventArgs { get; set; }
        public PersistentDrawerEventArgs(PersistentDrawerContent content = PersistentDrawerContent.None, ChatDrawerEventArgs chatDrawerEventArgs = null) : base(content != PersistentDrawerContent.None)
        {
            Content = content;
            ChatDrawerEventArgs = chatDrawerEventArgs;
        }
    }
}
