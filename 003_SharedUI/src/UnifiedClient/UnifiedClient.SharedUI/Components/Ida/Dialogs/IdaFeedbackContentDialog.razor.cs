/*
 * Shows feedback content for one search result in a MudBlazor dialog, with state coming from a
 * view model. Show opens the dialog full width, and after the first render the view model's
 * initialize command receives the result. A Title callback re-renders the dialog, and disposal
 * removes that callback.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida.Dialogs;

public partial class IdaFeedbackContentDialog : NowComponent, IDisposable
{
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Inject]
    private IDialogService dialogService { get; set; } = default!;

    [Inject]
    private IIdaFeedbackContentViewModel viewModel { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public required IdaFeedbackSearchResultDM IdaFeedbackSearchResult { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("ida", "idaFeedBackDialog");
        SetBindingContext(viewModel);
        // Paired with the removal in Dispose so the view model stops calling into this component
        // after it is gone.
        viewModel.RegisterPropertyChangedCallback(nameof(viewModel.Title), OnTitleChanged);
    }

    /// <summary>
    /// The explicit interface method below sends framework disposal here, so the callback is
    /// removed before base cleanup.
    /// </summary>
    private new void Dispose()
    {
        viewModel.RemovePropertyChangedCallback(nameof(viewModel.Title), OnTitleChanged);
        base.Dispose();
    }

    void IDisposable.Dispose()
    {
        Dispose();
    }

    private void OnTitleChanged()
    {
        MudDialog?.StateHasChanged();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Runs once, after parameters are set.
            viewModel.InitializeCommand.Execute(IdaFeedbackSearchResult);
        }
    }

    private void OnCloseButtonClicked()
    {
        MudDialog?.Close(DialogResult.Ok(true));
    }

    public static IDialogReference Show(IDialogService dialogService, IdaFeedbackSearchResultDM idaFeedbackSearchResult)
    {
        // The key must match the property name for MudBlazor to bind it.
        var parameters = new DialogParameters
        {
            { nameof(IdaFeedbackSearchResult), idaFeedbackSearchResult }
        };

        // Show Dialog
        var maxWidth = MaxWidth.ExtraExtraLarge;
        // Setting BackdropClick to false keeps an outside click from closing the dialog.
        var dialog = dialogService.Show<IdaFeedbackContentDialog>(string.Empty, parameters, new DialogOptions()
        {
            FullWidth = true,
            MaxWidth = maxWidth,
            BackdropClick = false
        });
       
        return dialog;
    }
}
