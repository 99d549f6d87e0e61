/*
 * Connects the Ida suggestions list to its view model and to the drawer manager. It renders the
 * view model's suggested responses, and a clicked response goes to the drawer manager, which
 * closes the suggestions drawer with it. The view model is started or stopped by two
 * drawer-manager events, the drawer's open state changing and the start/stop button, subscribed in
 * OnInitialized and removed in Dispose.
 */
using AsyncAwaitBestPractices;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.SharedUI.Components.Chat;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

public class IdaChatSuggestions : ChatComponentBase, IDisposable
{
    #region Injectables
    [Inject]
    private IDrawerManager drawerManager { get; set; } = default!;

    [Inject]
    private IIdaChatSuggestionsViewModel suggestionsViewModel { get; set; }

    #endregion Injectables

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
#pragma warning disable
        __builder.OpenComponent(0, typeof(IdaSuggestionsList));
        __builder.AddComponentParameter(1, "SuggestedResponses", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IdaSuggestedResponseDMList>(suggestionsViewModel.SuggestedResponses));
        // The click handler is wrapped in an Action, so the list's callback runs it synchronously
        // with the chosen response.
        __builder.AddComponentParameter(2, "OnResponseClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<IdaSuggestedResponseDM>>(EventCallback.Factory.Create<IdaSuggestedResponseDM>((object)this, new Action<IdaSuggestedResponseDM>(HandleResponseClicked))));
        __builder.CloseComponent();
#pragma warning restore
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();

        InitializeTracking("ida", "chatSuggestions");
        SetBindingContext(suggestionsViewModel);

        // Both handlers stay attached until Dispose removes them.
        drawerManager.OnIdaChatSuggestionsDrawerOpenChanged += HandleIdaSuggestionsDrawerOpenChanged;
        drawerManager.OnIdaStartStopButtonToggled += HandleIdaStartStopButtonToggled;
    }

    /// <summary>
    /// Declared new, but because the class lists IDisposable again, interface calls reach this
    /// method, which runs the base Dispose after unsubscribing.
    /// </summary>
    public new void Dispose()
    {
        if (drawerManager is not null)
        {
            drawerManager.OnIdaChatSuggestionsDrawerOpenChanged -= HandleIdaSuggestionsDrawerOpenChanged;
            drawerManager.OnIdaStartStopButtonToggled -= HandleIdaStartStopButtonToggled;
        }

        base.Dispose();
    }

    #region Event Handlers

    /// <summary>
    /// The event handler that is fired when the IdaSuggestions drawer open state is changed.
    /// </summary>
    private void HandleIdaSuggestionsDrawerOpenChanged(object sender, DrawerEventArgs drawerEventArgs)
    {
        // The manager's current open state decides, not the event arguments: open starts the view
        // model, closed stops it.
        if(drawerManager.IdaChatSuggestionsDrawerOpen)
        {
            suggestionsViewModel.Start();
        }
        else
        {
            suggestionsViewModel.Stop();
        }
    }

    /// <summary>
    /// The event handler that is fired when the Ida Start/Stop button is pressed
    /// </summary>
    private void HandleIdaStartStopButtonToggled(object sender, IdaStartStopEventArgs args)
    {
        // The button's Start value decides whether the view model is started or stopped.
        if(args.Start)
        {
            suggestionsViewModel.Start();
        }
        else
        {
            suggestionsViewModel.Stop();
        }
    }

    /// <summary>
    /// Close the chat drawer, and set the selected response in the drawer manager for the chat to respond to
    /// </summary>
    private void HandleResponseClicked(IdaSuggestedResponseDM response)
    {
        drawerManager.CloseIdaChatSuggestionsDrawer(response);
    }
    #endregion
}
