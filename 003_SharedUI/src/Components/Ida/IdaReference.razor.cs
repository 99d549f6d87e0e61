/*
 * Shows one reference, keeps its vote, and lets the user rate or open it. Each parameter update
 * copies the incoming Reference into the injected view model. The vote colours and the feedback
 * flag are all read from the view model's copy. Vote clicks go through the view model's
 * VoteCommand.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

public partial class IdaReference : NowComponent
{
    [Inject]
    private IChatLink chatLink { get; set; }

    [Inject]
    private IIdaReferenceViewModel viewModel { get; set; }

    [Parameter]
    public required IdaReferenceDM Reference { get; set; }

    [Parameter]
    public required bool DocumentViewerEnabled { get; set; }

    /// <summary>
    /// A null reference, or any vote other than the matching one, gives Default.
    /// </summary>
    private MudBlazor.Color _voteUpColor => viewModel.Reference?.Vote == IdaReferenceDM.VoteValue.Up ? MudBlazor.Color.Primary : MudBlazor.Color.Default;
    private MudBlazor.Color _voteDownColor => viewModel.Reference?.Vote == IdaReferenceDM.VoteValue.Down ? MudBlazor.Color.Primary : MudBlazor.Color.Default;
    private bool _isFeedbackAvailable => !string.IsNullOrEmpty(viewModel.Reference?.FeedbackId);

    protected override void OnInitialized()
    {
        InitializeTracking("ida", new[] { "reference" });

        SetBindingContext(viewModel);
    }


    public void Dispose()
    {
        base.Dispose();
    }


    protected override void OnParametersSet()
    {
        // This runs after every parameter update, so the view model always holds the latest
        // Reference from the parent.
        viewModel.Reference = Reference;
    }

    private async Task OnReferenceClick()
    {
        // Falls back to the parameter when the view model's copy is null.
        await chatLink.LaunchSourceAsync(viewModel.Reference ?? Reference, DocumentViewerEnabled);
    }

    private async Task OnVoteUpClick()
    {
        // The vote toggles: clicking up while the vote is Up sends None to clear it. From None or
        // Down, the click sends Up.
        await viewModel.VoteCommand.ExecuteAsync(viewModel.Reference?.Vote == IdaReferenceDM.VoteValue.Up ? IdaReferenceDM.VoteValue.None : IdaReferenceDM.VoteValue.Up);
    }

    private async Task OnVoteDownClick()
    {
        await viewModel.VoteCommand.ExecuteAsync(viewModel.Reference?.Vote == IdaReferenceDM.VoteValue.Down ? IdaReferenceDM.VoteValue.None : IdaReferenceDM.VoteValue.Down);
    }
}
