/*
 * Lists suggestion cards. It passes their more/less changes up to the parent. A card click goes to
 * OnResponseClick when a handler is bound.
 */
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

public partial class IdaSuggestionsList : NowComponent
{
    [Parameter]
    public IdaSuggestedResponseDMList SuggestedResponses { get; set; } = new();

    [Parameter]
    public EventCallback<bool> MoreLessChanged { get; set; }

    [Parameter]
    public EventCallback<IdaSuggestedResponseDM> OnResponseClick { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("ida", new[] { "suggestionList" });
    }

    private async Task HandleMoreLessChangedAsync(bool showingMore)
    {
        await MoreLessChanged.InvokeAsync(showingMore);
    }

    public async void HandleSuggestionCardClicked(IdaSuggestionCard card)
    {
        // With no handler bound, a click expands or collapses the clicked card instead.
        if (OnResponseClick.HasDelegate)
        {
            await OnResponseClick.InvokeAsync(card.SuggestedResponse);
        }
        else
        {
            await card.ToggleMoreLessAsync();
        }
    }
}
