/*
 * Shows a knowledge collection's timeline through a bound view model. Each parameter set passes
 * the current collection to the view model, and filter changes are merged into one flags value for
 * it. After each render, if a cascaded item id is set and that item is among the timeline entries,
 * the component scrolls it into view once.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails;

public partial class CollectionItemsTimeline : NowComponent, IDisposable
{
    [Inject]
    private IKnowledgeCollectionTimelineViewModel viewModel { get; set; } 

    [Inject]
    private IJSRuntime JS { get; set; }

    [Parameter]
    [EditorRequired]
    public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; }

    [CascadingParameter]
    public string SelectedKnowledgeItemId { get; set; }

    [Parameter]
    public bool PreviewMode { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "details", "timeline");

        SetBindingContext(viewModel);
    }
    
    public new void Dispose()
    {
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (string.IsNullOrEmpty(SelectedKnowledgeItemId) is false)
        {
            // Scrolls only once the item is loaded into some timeline entry; until then the id is
            // kept, so a later render tries again.
            if (viewModel.TimelineEntries.Any(e => e.Items.Any(i => i.Id == SelectedKnowledgeItemId)))
            {
                await JS.InvokeVoidAsync("ScrollElementIntoView", BuildId($"knowledgeItem-{SelectedKnowledgeItemId}"), "instant");                
            
                // Clearing the id stops the following renders from scrolling again unless a new id
                // is supplied.
                SelectedKnowledgeItemId = null;
            }
        }
    }     

    protected override void OnParametersSet()
    {
        // Runs on every parameter set, even when the collection has not changed.
        viewModel.SetCurrentKnowledgeCollectionCommand.Execute(CurrentKnowledgeCollection);
    }

    private string TimelineDateDisplayString(DateTime timelineDateTime)
    {
        // Dates are matched against today's UTC date, so "today" and "yesterday" follow the UTC
        // day.
        if (timelineDateTime.Date == DateTime.UtcNow.Date)
        {
            return Resources.Strings.Today;
        }
        else if (timelineDateTime.Date == DateTime.UtcNow.Date.AddDays(-1))
        {
            return Resources.Strings.Yesterday;
        }

        return timelineDateTime.Date.ToLongDateString();
    } 

    private void HandleTimelineFilterChanged(IReadOnlyCollection<KnowledgeCollectionTimelineFilters> values)
    {
        // Starts with no flags set, so a null or empty selection sends the zero value; a selection
        // of two flags A and B sends A | B.
        KnowledgeCollectionTimelineFilters combinedValues = default;

        if (values != null)
        {
            foreach (var value in values)
            {
                combinedValues |= value;
            }
        }

        viewModel.SetTimelineFilterCommand.Execute(combinedValues);
    }    
}
