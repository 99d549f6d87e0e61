/*
 * Keeps a home-screen list of knowledge collections redrawn while the index view model changes. It
 * does this by subscribing the component's state refresh to the busy flag, the shared-with-me
 * collections and the active call collection id. Dispose removes the same three subscriptions.
 */
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class HomeScreenCollectionsList : NowComponent, IDisposable
{
#pragma warning disable CS8618, CS9264
    [Inject]
    NavigationManager navMan { get; set; }
    [Parameter, EditorRequired]
    public List<ContactDM> Authors { get; set; } = new();
    [Parameter]
    public int CardWidth { get; set; } = 295;
    [Inject]
    IIndexViewModel indexViewModel { get; set; }
    [Parameter]
    public bool ShowBackground { get; set; } = true;
#pragma warning restore CS8618, CS9264

    protected override void OnInitialized()
    {
        InitializeTracking("home", "collectionsList");

        // Each of the three property subscriptions calls InvokeStateHasChanged, so any change to
        // these view-model values triggers a re-render of the list.
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.IsBusy), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.SharedWithMeKnowledgeCollections), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.ActiveCallCollectionId), InvokeStateHasChanged);
    }

    /// <summary>
    /// Hides the base Dispose with new and detaches the callbacks before base disposal, so the view
    /// model stops calling into this component once it is gone.
    /// </summary>
    public new void Dispose()
    {
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.IsBusy), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.SharedWithMeKnowledgeCollections), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.ActiveCallCollectionId), InvokeStateHasChanged);
        base.Dispose();
    }
}
