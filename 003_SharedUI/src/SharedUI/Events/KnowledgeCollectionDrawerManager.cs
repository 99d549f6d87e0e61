/*
 * Tracks the open state of four knowledge collection drawers (info, share, call details and item
 * info) and announces each change through a matching event. Each event's arguments carry the data
 * that drawer needs. Every Open method sets its flag to true before raising its event, so a
 * handler that reads the flag sees the new state. Every Close method clears the flag and raises
 * the event with default or empty payloads. CloseOpenKCDrawers relies on these flags to close only
 * the drawers currently marked open.
 */
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels;
using System;

namespace Selrodex.UnifiedClient.SharedUI
{
    public class KCInfoDrawerEventArgs : DrawerEventArgs
    {
        public KnowledgeCollectionDM KnowledgeCollectionItem { get; set; }
        public EventCallback OnRenameCollection { get; set; }
        public bool PreviewMode { get; set; }
        /// <summary>
        /// Besides the item, carries a rename callback and a preview flag that defaults to false.
        /// </summary>
        public KCInfoDrawerEventArgs(bool isOpen, EventCallback onRenameCollection, KnowledgeCollectionDM knowledgeCollectionItem = null, bool previewMode = false) : base(isOpen)
        {
            KnowledgeCollectionItem = knowledgeCollectionItem;
            OnRenameCollection = onRenameCollection;
            PreviewMode = previewMode;
        }
    }

    public class KCShareDrawerEventArgs : DrawerEventArgs
    {
        public KnowledgeCollectionDM KnowledgeCollectionItem { get; set; }
        public KCShareDrawerEventArgs(bool isOpen, KnowledgeCollectionDM knowledgeCollectionItem = null) : base(isOpen)
        {
            KnowledgeCollectionItem = knowledgeCollectionItem;
        }
    }

    public class KCCallDetailsDrawerEventArgs : DrawerEventArgs
    {
        public KnowledgeCollectionDM KnowledgeCollectionItem { get; set; }
        public CallDetailsDM CallDetails { get; set; }
        public bool IsTeamsCall { get; set; }
        public KCCallDetailsDrawerEventArgs(bool isOpen, KnowledgeCollectionDM knowledgeCollectionItem = null, CallDetailsDM callDetails = null) : base(isOpen)
        {
            KnowledgeCollectionItem = knowledgeCollectionItem;
            CallDetails = callDetails;
            // Copied from callDetails when one is given; a null callDetails, as in a close event,
            // yields false.
            IsTeamsCall = callDetails?.IsTeamsCall ?? false;
        }
    }

    public class KCItemInfoDrawerEventArgs : DrawerEventArgs
    {
        public string CollectionId { get; set; }
        public string ItemId { get; set; }
        /// <summary>
        /// Ids default to empty strings rather than null, so an event without ids still carries
        /// non-null strings.
        /// </summary>
        public KCItemInfoDrawerEventArgs(bool isOpen, string collectionId = "", string itemId ="") : base(isOpen)
        {
            CollectionId = collectionId;
            ItemId = itemId;
        }
    }

    public class KnowledgeCollectionDrawerManager : IKnowledgeCollectionDrawerManager
    {
        /// <summary>
        /// Changed only by the Open and Close methods below; they decide which drawers
        /// CloseOpenKCDrawers closes.
        /// </summary>
        public bool KCInfoDrawerOpen { get; private set; }
        public bool KCShareDrawerOpen { get; private set; }
        public bool KCCallDetailsDrawerOpen { get; private set; }
        public bool KCItemInfoDrawerOpen { get; private set; }

        public event EventHandler<KCInfoDrawerEventArgs> OnKCInfoDrawerOpenChanged;
        public event EventHandler<KCShareDrawerEventArgs> OnKCShareDrawerOpenChanged;
        public event EventHandler<KCCallDetailsDrawerEventArgs> OnKCCallDetailsDrawerOpenChanged;
        public event EventHandler<KCItemInfoDrawerEventArgs> OnKCItemInfoDrawerOpenChanged;

        /// <summary>
        /// Raises the event even when the drawer is already open, so a repeated call delivers the
        /// new payload to subscribers.
        /// </summary>
        public void OpenKCInfoDrawer(EventCallback onRenameCollection, KnowledgeCollectionDM knowledgeCollectionItem = null, bool previewMode = false)
        {
            KCInfoDrawerOpen = true;
            // The null-conditional call skips raising when nobody is subscribed, but the flag
            // above is still updated.
            OnKCInfoDrawerOpenChanged?.Invoke(this, new KCInfoDrawerEventArgs(true, onRenameCollection, knowledgeCollectionItem, previewMode));
        }

        public void OpenKCShareDrawer(KnowledgeCollectionDM knowledgeCollectionItem = null)
        {
            KCShareDrawerOpen = true;
            OnKCShareDrawerOpenChanged?.Invoke(this, new KCShareDrawerEventArgs(true, knowledgeCollectionItem));
        }  

        public void OpenKCCallDetailsDrawer(KnowledgeCollectionDM knowledgeCollectionItem = null, CallDetailsDM callDetails = null)
        {
            KCCallDetailsDrawerOpen = true;
            OnKCCallDetailsDrawerOpenChanged?.Invoke(this, new KCCallDetailsDrawerEventArgs(true, knowledgeCollectionItem, callDetails));
        }

        public void OpenKCItemInfoDrawer(string collectionId, string itemId)
        {
            KCItemInfoDrawerOpen = true;
            OnKCItemInfoDrawerOpenChanged?.Invoke(this, new KCItemInfoDrawerEventArgs(true, collectionId, itemId));
        }

        public void CloseKCInfoDrawer()
        {
            KCInfoDrawerOpen = false;
            // default is the default EventCallback, so the close payload has no rename callback,
            // no item and previewMode false.
            OnKCInfoDrawerOpenChanged?.Invoke(this, new KCInfoDrawerEventArgs(false, default));
        }

        public void CloseKCShareDrawer()
        {
            KCShareDrawerOpen = false;
            OnKCShareDrawerOpenChanged?.Invoke(this, new KCShareDrawerEventArgs(false));
        }

        public void CloseKCCallDetailsDrawer()
        {
            KCCallDetailsDrawerOpen = false;
            OnKCCallDetailsDrawerOpenChanged?.Invoke(this, new KCCallDetailsDrawerEventArgs(false));
        }

        public void CloseKCItemInfoDrawer()
        {
            KCItemInfoDrawerOpen = false;
            OnKCItemInfoDrawerOpenChanged?.Invoke(this, new KCItemInfoDrawerEventArgs(false, "", ""));
        }

        /// <summary>
        /// Each check skips drawers already closed, so no redundant event fires; with only the
        /// share drawer open, a single share event with isOpen false is raised.
        /// </summary>
        public void CloseOpenKCDrawers()
        {
            if (KCInfoDrawerOpen)
                CloseKCInfoDrawer();
            if (KCShareDrawerOpen)
                CloseKCShareDrawer();
            if (KCCallDetailsDrawerOpen)
                CloseKCCallDetailsDrawer();
            if (KCItemInfoDrawerOpen)
                CloseKCItemInfoDrawer();
        }
    }
}
