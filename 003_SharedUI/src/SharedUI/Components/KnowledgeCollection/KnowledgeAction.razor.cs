/*
 * Drives a multi-step flow for starting knowledge collection: pick contacts, pick a collection,
 * then start through the injected view model, which is the binding context. Selections from the
 * contacts selector and collection picker are copied into view-model properties, and the view
 * model's CurrentContext switches between the Contacts and Collection steps. After each render, a
 * JavaScript call reads the container's top offset so the container can fill the rest of the
 * viewport. When the view model raises CollectingStarted, the drawer closes and the user is routed
 * by item type. Dispose removes the subscriptions made in OnInitialized and on first render.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
    public partial class KnowledgeAction : NowComponent, IDisposable
    {
        [Inject] private IJSRuntime JS { get; set; }

        [Inject] private IKnowledgeActionViewModel knowledgeActionViewModel { get; set; }
        [Inject] private IDrawerManager drawerManager { get; set; }
        [Inject] private NavigationManager navManager { get; set; }

        private int _containerTop = 0;
        private Task<int> InvokeJS() => JS.InvokeAsync<int>("GetTopOfElementById", "knowledge-action-container").AsTask();
        /// <summary>
        /// For example, a viewport string of 100vh and a top of 64 give calc(100vh - 64px).
        /// </summary>
        private string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";

        /// <summary>
        /// Nothing in this code-behind assigns it, so Reset and LoadInitialSelectedContacts skip it
        /// while it is null.
        /// </summary>
        private ContactsSelector contactsSelector;

        protected override void OnInitialized()
        {
            InitializeTracking("collection", new[] { "action" });

            SetBindingContext(knowledgeActionViewModel);

            StartProcessingBreakpointChanges();
            StartProcessingViewportSizeChanges();

            knowledgeActionViewModel.CollectingStarted += HandleCollectingStartedEventAsync;
        }


        public void Dispose()
        {
            drawerManager.OnKnowledgeActionDrawerOpenChangedAsync -= HandleKnowledgeActionDrawerOpenChanged;
            knowledgeActionViewModel.CollectingStarted -= HandleCollectingStartedEventAsync;

            base.Dispose();
        }

        /// <summary>
        /// Runs after every render, so a moved container gets a new top. StateHasChanged is not
        /// called here, so the new height only appears on a later render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            var elrect = await InvokeJS();
            _containerTop = elrect;

            // Subscribing only on the first render keeps the handler from being added again on
            // each re-render.
            if (firstRender)
                drawerManager.OnKnowledgeActionDrawerOpenChangedAsync += HandleKnowledgeActionDrawerOpenChanged;
        }

        private async Task HandleKnowledgeActionDrawerOpenChanged(object sender, DrawerEventArgs drawerEventArgs)
        {
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, because the drawer
            // event may be raised outside it.
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleCollectingStartedEventAsync(object sender, KnowledgeActionEventArgs e)
        {
            await drawerManager.CloseKnowledgeActionDrawerAsync();

            // Image items navigate to the capture page for the collection. Chat items open the
            // chat drawer on mobile; on other layouts they navigate to chat only when not already
            // there. Any other type just closes the drawer.
            if (e.ItemType == KnowledgeItemTypeDM.Image)
                navManager.NavigateTo($"/capture/{e.CollectionId}");
            else if (e.ItemType == KnowledgeItemTypeDM.Chat)
            {
                if (LayoutViewModel.IsMobile)
                {
                    drawerManager.OpenChatDrawer(e.ChatThreadId);
                }
                else if (!navManager.IsOnBasePage("/chat"))
                {
                    navManager.NavigateTo("/chat");
                }
            }
        }

        /// <summary>
        /// The selector and view model are cleared before the initial contacts are loaded, so a
        /// later reset does not wipe the loaded contacts.
        /// </summary>
        public async Task Reset(string knowledgeCollectionId, KnowledgeItemTypeDM knowledgeItemType, object itemContext = null,
            List<ContactDM> initialSelectedContacts = null, bool withVideo = false)
        {
            if (contactsSelector != null)
            {
                await contactsSelector.Reset();
            }

            knowledgeActionViewModel.ResetCommand.Execute(new KnowledgeActionResetParams(knowledgeCollectionId, knowledgeItemType, itemContext, withVideo));

            if (initialSelectedContacts != null)
            {
                await LoadInitialSelectedContacts(initialSelectedContacts);
            }
        }

        private async Task LoadInitialSelectedContacts(List<ContactDM> initialSelectedContacts)
        {
            if (contactsSelector != null)
            {
                await contactsSelector.Reset(initialSelectedContacts);
            }

            // An empty list leaves the context that the reset set; a non-empty list skips straight
            // to the Collection step.
            if (initialSelectedContacts.Any())
            {
                knowledgeActionViewModel.SelectedContacts = initialSelectedContacts;
                knowledgeActionViewModel.CurrentContext = KnowledgeActionContext.Collection;
            }
        }

        private void ContactsSelectorOnSelectedContactsChanged(List<ContactDM> selectedContacts)
        {
            knowledgeActionViewModel.SelectedContacts = selectedContacts;
        }

        private void OnKnowledgeCollectionSelected(KnowledgeCollectionDM collection)
        {
            knowledgeActionViewModel.KnowledgeCollectionId = collection.Id;
        }

        private void OnNextButtonClicked()
        {
            knowledgeActionViewModel.CurrentContext = KnowledgeActionContext.Collection;
        }

        private async Task OnActionButtonClicked()
        {
            await knowledgeActionViewModel.StartCollectingCommand.ExecuteAsync(null);
        }

        private void ChangeToContactsContext()
        {
            // Going back to the contacts step clears the chosen collection, so it must be picked
            // again.
            knowledgeActionViewModel.KnowledgeCollectionId = string.Empty;
            knowledgeActionViewModel.CurrentContext = KnowledgeActionContext.Contacts;
        }

        private bool KnowledgeActionContactsFilter(ContactDM contact)
        {
            // Contacts whose AcsId is null, empty or whitespace are left out of the selector.
            return !string.IsNullOrWhiteSpace(contact.AcsId);
        }
    }
}
