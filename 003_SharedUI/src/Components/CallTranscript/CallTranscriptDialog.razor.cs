/*
 * Shows a call's transcript in a MudBlazor dialog. ShowCallTranscriptDialog opens it with the call
 * details and knowledge collection id. On initialization the component binds the injected
 * transcript view model, copies those two values onto it and runs its load command. Closing
 * cancels that command before closing the dialog. Width and content height follow the layout view
 * model's mobile flag and viewport height.
 */
using Selrodex.UnifiedClient.Resources;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.CallTranscript;
using System.Linq.Expressions;

// ReSharper disable once CheckNamespace
namespace Selrodex.UnifiedClient.SharedUI.Components.CallTranscript;

public partial class CallTranscriptDialog : NowComponent
{
    /// <summary>
    /// Cascaded in by MudBlazor when hosted in a dialog; Close uses a null-conditional call, so
    /// closing does nothing if the value is absent.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    [Parameter] public CallDetailsDM CallDetails { get; set; } = default!;
    [Parameter, EditorRequired] public string KnowledgeCollectionId { get; set; } = default!;

    [Inject]
    private ICallTranscriptViewModel callTranscriptViewModel { get; set; } = default!;

    private string _titleTextStyle { get; } = "white-space: nowrap; overflow: hidden; text-overflow: ellipsis;";

    /// <summary>
    /// Mobile layouts get 90% width so the dialog does not touch the screen edges.
    /// </summary>
    private string _dialogStyle => $"border-radius:4px;width:{(LayoutViewModel.IsMobile ? "90%" : "100%")}";

    /// <summary>
    /// Content height is capped at 170px below the viewport height, and anything taller scrolls
    /// vertically.
    /// </summary>
    private string _dialogContentStyle => $"max-height: calc({LayoutViewModel.ViewportHeightStr} - 170px); overflow-y: scroll";

    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("callTranscript", "dialog");
        SetBindingContext(callTranscriptViewModel);

        StartProcessingBreakpointChanges();
        StartProcessingViewportSizeChanges();

        // The load runs only when both parameters were supplied; otherwise no transcript is
        // requested.
        if (CallDetails is not null && KnowledgeCollectionId is not null)
        {
            callTranscriptViewModel.ServerCallId = CallDetails.ServerCallId;
            callTranscriptViewModel.KnowledgeCollectionId = KnowledgeCollectionId;
            await callTranscriptViewModel.LoadTranscriptCommand.ExecuteAsync(null);
        }
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    public static IDialogReference ShowCallTranscriptDialog(IDialogService dialogService,
        CallDetailsDM callDetails, string knowledgeCollectionId)
    {
        // The keys must match the parameter property names, because MudBlazor assigns dialog
        // parameters by name.
        var parameters = new DialogParameters
        {
            { "CallDetails", callDetails }, { "KnowledgeCollectionId", knowledgeCollectionId }
        };

        // No title and no built-in close button, so a backdrop click or the Close method dismisses
        // it.
        return dialogService.Show<CallTranscriptDialog>(string.Empty, parameters, new DialogOptions
            { BackdropClick = true, CloseButton = false });
    }

    private void Close()
    {
        // Cancelling first stops an in-flight transcript load from continuing after the dialog is
        // gone.
        callTranscriptViewModel.LoadTranscriptCommand.Cancel();
        MudDialog?.Close();
    }
}
