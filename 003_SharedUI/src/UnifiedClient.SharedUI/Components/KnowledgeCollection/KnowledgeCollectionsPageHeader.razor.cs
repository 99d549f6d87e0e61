/*
 * Header for the collections page that sets up tracking on initialization and forwards a
 * new-collection click to the parent's callback, while the parent controls IsDisabled.
 */
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
public partial class KnowledgeCollectionsPageHeader : NowComponent
{
    [Parameter] public EventCallback OnNewCollectionClicked { get; set; }
    [Parameter] public bool IsDisabled { get; set; } = false;
    protected override void OnInitialized()
    {
        InitializeTracking("collection", "pageHeader");
    }
    private async Task NewKnowledgeCollection()
    {
        await OnNewCollectionClicked.InvokeAsync();
    }
}
