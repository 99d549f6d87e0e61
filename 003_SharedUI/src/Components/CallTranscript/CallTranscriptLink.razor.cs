/*
 * Shows a call transcript link and keeps its availability status current. Each time the call
 * details and collection id parameters are set, it cancels any earlier status request on the view
 * model, copies the new values onto it and runs the status command again. Clicking opens the
 * transcript dialog with the same inputs.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.CallTranscript;
using Selrodex.UnifiedClient.ViewModels.Models.CallTranscript;
using Microsoft.AspNetCore.Components;
using MudBlazor;

// ReSharper disable once CheckNamespace
namespace Selrodex.UnifiedClient.SharedUI.Components.CallTranscript;

public partial class CallTranscriptLink : NowComponent
{
    [Parameter] public bool DisplayAvailabilityStatus { get; set; } = true;
    
    [Parameter, EditorRequired] public CallDetailsDM CallDetails { get; set; } = default!;
    [Parameter, EditorRequired] public string KnowledgeCollectionId { get; set; } = default!;

    [Inject] private IDialogService dialogService { get; set; } = default!;
    [Inject] private ICallTranscriptViewModel callTranscriptViewModel { get; set; } = default!;

    protected override void OnInitialized()
    {
        InitializeTracking("callTranscript", "link");
        SetBindingContext(callTranscriptViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }
    
    private async Task ShowCallTranscriptDialog()
    {
        if (CallDetails is not null && KnowledgeCollectionId is not null)
        {
            // Awaiting the dialog reference's Result makes this task finish only when the dialog
            // closes, not when it opens.
            await SharedUI.Components.CallTranscript.CallTranscriptDialog.ShowCallTranscriptDialog(dialogService, CallDetails, KnowledgeCollectionId).Result;
        }
    }
    
    protected override async Task OnParametersSetAsync()
    {
        if (CallDetails is not null && KnowledgeCollectionId is not null)
        {
            // Parameters can change between renders, so the status request for the previous call
            // is cancelled before the ids are replaced.
            callTranscriptViewModel.GetTranscriptStatusCommand.Cancel();
            callTranscriptViewModel.KnowledgeCollectionId = KnowledgeCollectionId;
            callTranscriptViewModel.ServerCallId = CallDetails.ServerCallId;
            
            await callTranscriptViewModel.GetTranscriptStatusCommand.ExecuteAsync(null);
        }
    }
}
