/*
 * Contract for the four knowledge collection drawers: each has an open flag, a change event, and
 * open and close methods, plus CloseOpenKCDrawers for all of them.
 */
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI;

public interface IKnowledgeCollectionDrawerManager
{
    bool KCInfoDrawerOpen { get; }
    bool KCShareDrawerOpen { get; }
    bool KCCallDetailsDrawerOpen { get; }
    bool KCItemInfoDrawerOpen { get; }
    event EventHandler<KCInfoDrawerEventArgs> OnKCInfoDrawerOpenChanged;
    event EventHandler<KCShareDrawerEventArgs> OnKCShareDrawerOpenChanged;
    event EventHandler<KCCallDetailsDrawerEventArgs> OnKCCallDetailsDrawerOpenChanged;
    event EventHandler<KCItemInfoDrawerEventArgs> OnKCItemInfoDrawerOpenChanged;
    /// <summary>
    /// The rename callback is required; the collection defaults to null and preview mode to false.
    /// </summary>
    void OpenKCInfoDrawer(EventCallback onRenameCollection, KnowledgeCollectionDM knowledgeCollectionItem = null, bool previewMode = false);
    void OpenKCShareDrawer(KnowledgeCollectionDM knowledgeCollectionItem = null);
    void OpenKCCallDetailsDrawer(KnowledgeCollectionDM knowledgeCollectionItem = null, CallDetailsDM callDetails = null);
    /// <summary>
    /// Unlike the other open methods, the item drawer takes ids rather than model objects.
    /// </summary>
    void OpenKCItemInfoDrawer(string collectionId, string itemId);
    void CloseKCInfoDrawer();
    void CloseKCShareDrawer();
    void CloseKCCallDetailsDrawer();
    void CloseKCItemInfoDrawer();
    void CloseOpenKCDrawers();
}
