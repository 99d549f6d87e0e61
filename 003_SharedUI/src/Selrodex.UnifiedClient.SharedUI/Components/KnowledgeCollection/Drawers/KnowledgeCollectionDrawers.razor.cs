/*
 * Hosts four drawers: collection information, sharing, call details and item info. Their open
 * state and content come from events on an injected knowledge collection drawer manager, not from
 * parameters. The component subscribes after its first render and unsubscribes in Dispose. Each
 * handler stores the open flag, copies the payload only when opening, and requests a re-render.
 * Closing a drawer from the UI calls the matching Close method on the manager. The info, share and
 * call details drawers share one _knowledgeCollectionItem field, so whichever of them was opened
 * last decides the collection all three render.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers
{
    public class KnowledgeCollectionDrawers : NowComponent, IDisposable
    {
        /// <summary>
        /// Each open flag is written only by its own event handler.
        /// </summary>
        private bool _kcInfoDrawerOpen;
        /// <summary>
        /// Supplied with the info drawer's open event and invoked by that drawer's edit button.
        /// </summary>
        private EventCallback _onRenameCollection;
        /// <summary>
        /// When true, the info drawer hides its edit button, and the value is also passed to the
        /// drawer content as PreviewMode.
        /// </summary>
        private bool _kcInfoPreviewMode;
        private bool _kcShareDrawerOpen;
        private bool _kcCallDetailsDrawerOpen;
        private CallDetailsDM _callDetails;
        /// <summary>
        /// When true, the call details drawer header shows a 24×24 Teams image.
        /// </summary>
        private bool _isTeamsCall;
        private bool _kcItemInfoDrawerOpen;
        /// <summary>
        /// Shared by the info, share and call details drawers. It is never cleared on close, so a
        /// closed drawer keeps its last collection.
        /// </summary>
        private KnowledgeCollectionDM _knowledgeCollectionItem;

        [Inject]
        private IKnowledgeCollectionDrawerManager drawerManager { get; set; }

        /// <summary>
        /// Starts empty, so the item info drawer receives empty ids until its first open event
        /// arrives.
        /// </summary>
        private string _kcItemInfoCollectionId = string.Empty;
        private string _kcItemInfoItemId = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Drawer>(0);
            builder.AddComponentParameter(1, "DrawerOpen", _kcInfoDrawerOpen);
            // The drawer's change is reported to the manager. _kcInfoDrawerOpen itself is set only
            // by the handler for the manager's event.
            builder.AddComponentParameter(2, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, drawerManager.CloseKCInfoDrawer));
            builder.AddComponentParameter(3, "Title", Strings.CollectionInformation);
            builder.AddAttribute(4, "AdditionalContent", (RenderFragment)(contentBuilder =>
            {
                if (!_kcInfoPreviewMode)
                {
                    contentBuilder.OpenComponent<MudIconButton>(5);
                    contentBuilder.AddComponentParameter(6, "Icon", Icons.Material.Filled.Edit);
                    // Wraps the stored rename callback. Before any info open event arrives, this
                    // is a default EventCallback.
                    contentBuilder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _onRenameCollection));
                    contentBuilder.CloseComponent();
                }
            }));
            builder.AddAttribute(8, "Child", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<KnowledgeCollectionInfoDrawer>(9);
                childBuilder.AddComponentParameter(10, "CurrentKnowledgeCollection", _knowledgeCollectionItem);
                childBuilder.AddComponentParameter(11, "PreviewMode", _kcInfoPreviewMode);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Drawer>(13);
            builder.AddComponentParameter(14, "DrawerOpen", _kcShareDrawerOpen);
            builder.AddComponentParameter(15, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, drawerManager.CloseKCShareDrawer));
            builder.AddComponentParameter(16, "Title", Strings.ShareCollection);
            builder.AddAttribute(17, "Child", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<KnowledgeCollectionShareDrawer>(18);
                childBuilder.AddComponentParameter(19, "CurrentKnowledgeCollection", _knowledgeCollectionItem);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Drawer>(21);
            builder.AddComponentParameter(22, "DrawerOpen", _kcCallDetailsDrawerOpen);
            builder.AddComponentParameter(23, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, drawerManager.CloseKCCallDetailsDrawer));
            // The null-conditional operator gives a null title instead of throwing before any
            // collection has been supplied.
            builder.AddComponentParameter(24, "Title", _knowledgeCollectionItem?.Name);
            builder.AddAttribute(25, "AdditionalContent", (RenderFragment)(contentBuilder =>
            {
                if (_isTeamsCall)
                {
                    contentBuilder.OpenComponent<MudImage>(26);
                    // A static asset path inside the SharedUI library's _content folder.
                    contentBuilder.AddComponentParameter(27, "Src", "_content/Selrodex.UnifiedClient.SharedUI/images/MicrosoftTeams.png");
                    contentBuilder.AddComponentParameter(28, "Width", (int?)24);
                    contentBuilder.AddComponentParameter(29, "Height", (int?)24);
                    contentBuilder.AddComponentParameter(30, "Class", "mr-4");
                    contentBuilder.CloseComponent();
                }
            }));
            builder.AddAttribute(31, "Child", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<KnowledgeCollectionCallDetails>(32);
                childBuilder.AddComponentParameter(33, "CurrentKnowledgeCollection", _knowledgeCollectionItem);
                childBuilder.AddComponentParameter(34, "CallDetails", _callDetails);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Drawer>(36);
            builder.AddComponentParameter(37, "DrawerOpen", _kcItemInfoDrawerOpen);
            builder.AddComponentParameter(38, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, drawerManager.CloseKCItemInfoDrawer));
            builder.AddComponentParameter(39, "Title", Strings.Info);
            builder.AddAttribute(40, "Child", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<KnowledgeCollectionItemInfoDrawer>(41);
                // These ids come only from the item info event and are independent of
                // _knowledgeCollectionItem.
                childBuilder.AddComponentParameter(42, "InitialCollectionId", _kcItemInfoCollectionId);
                childBuilder.AddComponentParameter(43, "InitialItemId", _kcItemInfoItemId);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("collection", "drawers");
        }

        /// <summary>
        /// Removes all four handlers before base cleanup, so the manager's events no longer hold
        /// delegates to this component or trigger StateHasChanged on it after disposal.
        /// </summary>
        public new void Dispose()
        {
            drawerManager.OnKCInfoDrawerOpenChanged -= OnKCInfoDrawerOpenChanged;
            drawerManager.OnKCShareDrawerOpenChanged -= OnKCShareDrawerOpenChanged;
            drawerManager.OnKCCallDetailsDrawerOpenChanged -= OnKCCallDetailsDrawerOpenChanged;
            drawerManager.OnKCItemInfoDrawerOpenChanged -= OnKCItemInfoDrawerOpenChanged;

            base.Dispose();
        }

        /// <summary>
        /// Subscription waits for the first render, so events raised earlier are not received and
        /// every drawer starts closed.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                drawerManager.OnKCInfoDrawerOpenChanged += OnKCInfoDrawerOpenChanged;
                drawerManager.OnKCShareDrawerOpenChanged += OnKCShareDrawerOpenChanged;
                drawerManager.OnKCCallDetailsDrawerOpenChanged += OnKCCallDetailsDrawerOpenChanged;
                drawerManager.OnKCItemInfoDrawerOpenChanged += OnKCItemInfoDrawerOpenChanged;
            }
        }
        
        private void OnKCInfoDrawerOpenChanged(object sender, KCInfoDrawerEventArgs kcInfoDrawerEventArgs)
        {
            // On close, only the flag changes and the previous content stays in the fields, so the
            // drawer still renders its last content while closed.
            _kcInfoDrawerOpen = kcInfoDrawerEventArgs.isOpen;

            if (_kcInfoDrawerOpen)
            {
                _knowledgeCollectionItem = kcInfoDrawerEventArgs.KnowledgeCollectionItem;
                _onRenameCollection = kcInfoDrawerEventArgs.OnRenameCollection;
                _kcInfoPreviewMode = kcInfoDrawerEventArgs.PreviewMode;
            }

            // The manager's events are not UI events of this component, so a re-render has to be
            // requested explicitly.
            StateHasChanged();
        }

        private void OnKCShareDrawerOpenChanged(object sender, KCShareDrawerEventArgs kcShareDrawerEventArgs)
        {
            _kcShareDrawerOpen = kcShareDrawerEventArgs.isOpen;

            if (_kcShareDrawerOpen)
            {
                // Replaces the collection that the info and call details drawers also render.
                _knowledgeCollectionItem = kcShareDrawerEventArgs.KnowledgeCollectionItem;
            }

            StateHasChanged();
        }

        private void OnKCCallDetailsDrawerOpenChanged(object sender, KCCallDetailsDrawerEventArgs kcCallDetailsDrawerEventArgs)
        {
            _kcCallDetailsDrawerOpen = kcCallDetailsDrawerEventArgs.isOpen;

            if (_kcCallDetailsDrawerOpen)
            {
                _knowledgeCollectionItem = kcCallDetailsDrawerEventArgs.KnowledgeCollectionItem;
                _callDetails = kcCallDetailsDrawerEventArgs.CallDetails;
                // Only set on open, so the Teams image keeps its last value until the next call
                // details open event.
                _isTeamsCall = kcCallDetailsDrawerEventArgs.IsTeamsCall;
            }

            StateHasChanged();
        }

        private void OnKCItemInfoDrawerOpenChanged(object sender, KCItemInfoDrawerEventArgs kcItemInfoDrawerEventArgs)
        {
            _kcItemInfoDrawerOpen = kcItemInfoDrawerEventArgs.isOpen;

            if (_kcItemInfoDrawerOpen)
            {
                // Both ids are replaced together only on open. A close event leaves the last pair
                // in place.
                _kcItemInfoCollectionId = kcItemInfoDrawerEventArgs.CollectionId;
                _kcItemInfoItemId = kcItemInfoDrawerEventArgs.ItemId;
            }

            StateHasChanged();
        }
    }
}
