/*
 * Connects the caption-suggestions view model to a ClosedCaptionsContainer. It passes the partial
 * and final captions and the translation-active flag, and it handles caption clicks. When a
 * caption is clicked, the component closes any open drawers, opens the suggestions drawer, and
 * then asks the view model for a suggestion for that caption. The view model is set as the binding
 * context in OnInitialized.
 */
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class ClosedCaptions : NowComponent, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private IDrawerManager drawerManager { get; set; }
    [Inject] private Selrodex.UnifiedClient.ViewModels.IIdaCaptionSuggestionsViewModel _idaCaptionSuggestionsViewModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ClosedCaptionsContainer>(0);
        // The partial and final caption collections are read from the view model on each render
        // and passed on unchanged.
        builder.AddComponentParameter(1, "PartialCaptions", _idaCaptionSuggestionsViewModel.PartialCaptions);
        builder.AddComponentParameter(2, "FinalCaptions", _idaCaptionSuggestionsViewModel.FinalCaptions);
        builder.AddComponentParameter(3, "OnClosedCaptionClicked", EventCallback.Factory.Create<ContactClosedCaption>(this, OnClosedCaptionsClicked));
        builder.AddComponentParameter(4, "ClosedCaptionsTranslationActive", _idaCaptionSuggestionsViewModel.IsClosedCaptionsTranslationActive);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("call", "captions", "closedCaptions");
        SetBindingContext(_idaCaptionSuggestionsViewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Does nothing for a null caption. Open drawers are closed and awaited before the suggestions
    /// drawer is opened, and the suggestion is requested only after that drawer has been opened.
    /// </summary>
    private async Task OnClosedCaptionsClicked(ContactClosedCaption caption)
    {
        if (caption != null)
        {
            await drawerManager.CloseOpenDrawersAsync();
            drawerManager.OpenIdaCaptionSuggestionsDrawer();
            await _idaCaptionSuggestionsViewModel.GetSuggestionCommand.ExecuteAsync(caption);
        }
    }
}
