/*
 * Shows one suggested response as a card. Expansion is delegated to an ExpandableMarkdown
 * instance. MoreLessChanged passes the expanded state up to the parent. A click sends the card
 * itself through OnClick, so the parent can read the card's response or call ToggleMoreLessAsync.
 */
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Windows.Input;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

public partial class IdaSuggestionCard : NowComponent
{
    [Inject]
    private IDrawerManager drawerManager { get; set; }

    [Parameter]
    public IdaSuggestedResponseDM SuggestedResponse { get; set; } = new();

    [Parameter]
    public EventCallback<bool> MoreLessChanged { get; set; }

    /// <summary>
    /// ToggleMoreLessAsync forwards to this instance.
    /// </summary>
    private ExpandableMarkdown _expandableMarkdown = new();

    [Parameter]
    public EventCallback<IdaSuggestionCard> OnClick { get; set; }

    [Parameter]
    public ICommand? LinkCommand { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("ida", new[] { "suggestionCard" });
    }

    private bool IsReferenceAvailable(ChatMessageDM? message)
    {
        if (message == null) return false;
        var iDAMessageDM = message as IdaChatMessageDM;
        // A message that is not an IdaChatMessageDM makes the left side null. Null compared with 0
        // is false, so such a message counts as having no references.
        return iDAMessageDM?.References.Count > 0;
    }

    private async void HandleResponseClicked()
    {
        // Passes the card, not just the response, so a handler can also expand or collapse this
        // card.
        await OnClick.InvokeAsync(this);
    }

    public async Task ToggleMoreLessAsync()
    {
        await _expandableMarkdown.ToggleMoreLessAsync();
    }

    private async Task HandleMoreLessChangedAsync(bool showingMore)
    {
        await MoreLessChanged.InvokeAsync(showingMore);
    }
}
