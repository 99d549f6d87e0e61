/*
 * Renders a drawer that lists who a knowledge collection is shared with and lets the user pick
 * contacts to share it with, building all markup by hand through RenderTreeBuilder. The injected
 * view model holds the loaded collection, its author, the selected contacts and the busy flags;
 * every parameter set pushes CurrentKnowledgeCollection into it, and confirming Share runs its
 * update command. A local flag switches the body between the shared-with list and the contacts
 * picker. After each render a JavaScript call measures the container's top offset so its height
 * can fill the rest of the viewport. On first render the component subscribes to the drawer
 * manager's open-changed event, which resets the drawer, and Dispose unsubscribes.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers;

public class KnowledgeCollectionShareDrawer : NowComponent, IDisposable
{
    /// <summary>
    /// SVG path markup passed to MudIcon as the Icon of the shared-with header.
    /// </summary>
    private const string SharedWithIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";

    /// <summary>
    /// Given to the outer MudPaper as its id and also passed to GetTopOfElementById, so both must
    /// stay the same string or the height measurement targets nothing.
    /// </summary>
    private readonly string _containerId = "share-knowledge-collection-container";
    /// <summary>
    /// Starts at 0, so the first render uses the full viewport height; OnAfterRenderAsync
    /// overwrites it with the measured offset.
    /// </summary>
    private int _containerTop;
    /// <summary>
    /// True while the picker replaces the list; ShowContactsList sets it, and Cancel, Share and
    /// ResetDrawerState clear it.
    /// </summary>
    private bool _showContactsPicker;

    private ContactsSelector _contactsSelector;

    [Parameter]
    [EditorRequired]
    public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private IShareKnowledgeCollectionViewModel viewModel { get; set; }

    [Inject]
    private IKnowledgeCollectionDrawerManager drawerManager { get; set; }

    /// <summary>
    /// Read from the view model rather than the parameter, so it stays null until the view model
    /// has loaded the collection, and the loader shows until then.
    /// </summary>
    private KnowledgeCollectionDM CollectionDetails => viewModel.CurrentKnowledgeCollection;

    /// <summary>
    /// For example, if ViewportHeightStr is "100vh" and the measured top is 64, this yields
    /// "calc(100vh - 64px)".
    /// </summary>
    private string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";

    /// <summary>
    /// With no author this gives Strings.Unknown followed by " (", Strings.Owner and ")".
    /// </summary>
    private string AuthorDisplayName =>
        (viewModel.Author != null ? viewModel.Author.Name : Strings.Unknown) + " (" + Strings.Owner + ")";

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer's diff matches the same frames on
    /// every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "id", _containerId);
        builder.AddComponentParameter(2, "Class", "d-flex flex-column");
        builder.AddComponentParameter(3, "Height", _containerHeight);
        builder.AddComponentParameter(4, "Outlined", false);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildDrawerContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Check order decides what shows: a busy view model or missing collection always wins, then
    /// the picker, then the update loader, then the list.
    /// </summary>
    private void BuildDrawerContent(RenderTreeBuilder builder)
    {
        if (viewModel.IsBusy || CollectionDetails == null)
        {
            builder.OpenComponent<IndeterminateLoader>(0);
            builder.CloseComponent();
        }
        else if (_showContactsPicker)
        {
            // Each region gives the called builder its own sequence-number space, so its numbering
            // from 0 cannot clash with this method's.
            builder.OpenRegion(1);
            BuildContactsPicker(builder);
            builder.CloseRegion();
        }
        else if (viewModel.IsUpdatingSharedWith)
        {
            builder.OpenComponent<IndeterminateLoader>(2);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenRegion(3);
            BuildSharedWithList(builder);
            builder.CloseRegion();
        }
    }

    private void BuildContactsPicker(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex-grow-1");
        builder.AddAttribute(2, "style", "min-height: 0;");
        builder.OpenComponent<ContactsSelector>(3);
        // The picker starts from the view model's current selection; changes come back through the
        // callback, which replaces the list.
        builder.AddComponentParameter(4, "InitialSelectedContacts", viewModel.SelectedContacts);
        builder.AddComponentParameter(5, "OnSelectedContactsChanged",
            EventCallback.Factory.Create<List<ContactDM>>(this, ContactsSelectorOnSelectedContactsChanged));
        // Limits the picker to contacts that pass KnowledgeActionContactsFilter.
        builder.AddComponentParameter(6, "ContactsFilter", new Func<ContactDM, bool>(KnowledgeActionContactsFilter));
        builder.AddComponentParameter(7, "ItemTemplate", (RenderFragment<ContactDM>)(contact => itemBuilder =>
        {
            itemBuilder.OpenComponent<ContactListItem>(0);
            itemBuilder.AddComponentParameter(1, "Contact", contact);
            itemBuilder.CloseComponent();
        }));
        // Keeps a reference to the picker instance each time it is rendered.
        builder.AddComponentReferenceCapture(8, value => _contactsSelector = (ContactsSelector)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudPaper>(9);
        builder.AddComponentParameter(10, "Width", "100%");
        builder.AddComponentParameter(11, "Class", "d-flex align-items-center justify-end px-5 py-4");
        builder.AddComponentParameter(12, "Elevation", 0);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenComponent<MudStack>(0);
            paperBuilder.AddComponentParameter(1, "Row", true);
            paperBuilder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildContactsPickerButtons);
            paperBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContactsPickerButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "id", BuildId("cancelShareWithContactsBtn"));
        builder.AddComponentParameter(2, "Color", Color.Info);
        builder.AddComponentParameter(3, "FullWidth", false);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        // Cancel hides the picker and runs the view model's ResetCommand through ResetDrawerState.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDrawerState));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Strings.Cancel)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(7);
        builder.AddComponentParameter(8, "id", BuildId("shareWithContactsBtn"));
        builder.AddComponentParameter(9, "Color", Color.Info);
        builder.AddComponentParameter(10, "FullWidth", false);
        builder.AddComponentParameter(11, "Variant", Variant.Filled);
        // Share hides the picker before awaiting the update, so the next render reaches the
        // IsUpdatingSharedWith branch instead of the picker.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnShareWithContactsButtonClicked));
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Strings.Share)));
        builder.CloseComponent();
    }

    private void BuildSharedWithList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "px-4");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudStack>(0);
            stackBuilder.AddComponentParameter(1, "Row", true);
            stackBuilder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            stackBuilder.AddComponentParameter(3, "Justify", (Justify?)Justify.SpaceBetween);
            stackBuilder.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildSharedWithHeader);
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<MudStack>(5);
            stackBuilder.AddComponentParameter(6, "Row", true);
            stackBuilder.AddComponentParameter(7, "Class", "flex-wrap");
            stackBuilder.AddComponentParameter(8, "Spacing", 0);
            stackBuilder.AddComponentParameter(9, "ChildContent", (RenderFragment)BuildSharedWithChips);
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSharedWithHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenComponent<MudIcon>(0);
            titleBuilder.AddComponentParameter(1, "Icon", SharedWithIcon);
            titleBuilder.CloseComponent();

            titleBuilder.OpenComponent<MudText>(2);
            titleBuilder.AddComponentParameter(3, "Typo", Typo.subtitle1);
            titleBuilder.AddComponentParameter(4, "Style", "font-weight: 500;");
            titleBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Strings.SharedWith)));
            titleBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // This button only flips the flag; the EventCallback re-renders the component afterwards,
        // which brings up the picker.
        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Color", Color.Info);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowContactsList));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Strings.Share)));
        builder.CloseComponent();
    }

    private void BuildSharedWithChips(RenderTreeBuilder builder)
    {
        // The author chip comes first, without a close button and with the owner suffix.
        if (viewModel.Author != null)
        {
            builder.OpenComponent<ContactChip>(0);
            builder.AddComponentParameter(1, "ContactDm", viewModel.Author);
            builder.AddComponentParameter(2, "DisplayName", AuthorDisplayName);
            builder.AddComponentParameter(3, "ShowCloseButton", false);
            builder.AddComponentParameter(4, "Style", "width: fit-content;");
            builder.CloseComponent();
        }

        // One chip per selected contact, in the name order set by
        // ContactsSelectorOnSelectedContactsChanged.
        foreach (var c in viewModel.SelectedContacts)
        {
            builder.OpenComponent<ContactChip>(5);
            builder.AddComponentParameter(6, "ContactDm", c);
            builder.AddComponentParameter(7, "ShowCloseButton", false);
            builder.AddComponentParameter(8, "Style", "width: fit-content;");
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "drawers", "share");
        SetBindingContext(viewModel);

        StartProcessingViewportSizeChanges();
    }

    /// <summary>
    /// Declared with new, so it hides the base Dispose; it removes the handler before calling the
    /// base. Removing a handler that was never added, as when disposal comes before the first
    /// render, does nothing.
    /// </summary>
    public new void Dispose()
    {
        drawerManager.OnKCShareDrawerOpenChanged -= HandleKCShareDrawerOpenChanged;

        base.Dispose();
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter set, including parent re-renders that pass the same collection.
        viewModel.SetCurrentKnowledgeCollectionCommand.Execute(CurrentKnowledgeCollection);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, not just the first, so the offset is re-measured each time; the
        // new value only affects the height on a later render.
        int top = await JS.InvokeAsync<int>("GetTopOfElementById", _containerId);
        _containerTop = top;

        if (firstRender)
        {
            // firstRender is true once per instance, so the handler is added exactly once.
            drawerManager.OnKCShareDrawerOpenChanged += HandleKCShareDrawerOpenChanged;
        }
    }

    /// <summary>
    /// Any open or close change resets the drawer; the event arguments are ignored.
    /// </summary>
    private void HandleKCShareDrawerOpenChanged(object sender, DrawerEventArgs drawerEventArgs)
    {
        ResetDrawerState();
    }

    private async Task ShareKnowledgeCollection()
    {
        await viewModel.UpdateSharedWithCommand.ExecuteAsync(null);
    }

    private void ShowContactsList()
    {
        _showContactsPicker = true;
    }

    private void ContactsSelectorOnSelectedContactsChanged(List<ContactDM> selectedContacts)
    {
        // The selection is stored sorted by name; for example Zoe, Ann becomes Ann, Zoe.
        viewModel.SelectedContacts = selectedContacts.OrderBy(c => c.Name).ToList();
    }

    private bool KnowledgeActionContactsFilter(ContactDM contact)
    {
        // A null, empty or whitespace-only AcsId excludes the contact.
        var result = !string.IsNullOrWhiteSpace(contact.AcsId);
        return result;
    }

    private async Task OnShareWithContactsButtonClicked()
    {
        _showContactsPicker = false;
        await viewModel.UpdateSharedWithCommand.ExecuteAsync(null);
    }

    private void ResetDrawerState()
    {
        _showContactsPicker = false;
        viewModel.ResetCommand.Execute(null);
        // An explicit re-render is needed here because, when called from the drawer manager event,
        // this runs outside a Blazor UI callback that would re-render on its own.
        InvokeStateHasChanged();
    }
}
