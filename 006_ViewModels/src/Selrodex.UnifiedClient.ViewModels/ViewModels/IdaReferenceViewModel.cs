/*
 * Holds one reference item, sends the user's vote on it as document feedback, and warms the cache
 * for its knowledge collection. Assigning Reference runs OnReferenceChanged, which starts a
 * fire-and-forget preload. When the preload finishes, PropertyChanged is raised again for
 * Reference so bindings re-read data that is now cached. Voting sets the vote locally first, then
 * overwrites it with the value the feedback service returns, if there is one.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.ViewModels
{
  public partial class IdaReferenceViewModel : ViewModelBase, IIdaReferenceViewModel
  {
    private readonly IIdaFeedbackService _idaFeedbackService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;

    /// <summary>
    /// Gets or sets the IdaReferenceDM.
    /// </summary>
    [ObservableProperty]
    private IdaReferenceDM? _reference;

    public IdaReferenceViewModel(IIdaFeedbackService idaFeedbackService,
      IKnowledgeCollectionService knowledgeCollectionService)
    {
      _knowledgeCollectionService = knowledgeCollectionService;
      _idaFeedbackService = idaFeedbackService;
    }

    /// <summary>
    /// Handles the vote command.
    /// </summary>
    [RelayCommand]
    private async Task VoteAsync(IdaReferenceDM.VoteValue vote)
    {
      // Votes are sent only when the reference has a feedback id. Otherwise the command does
      // nothing and the local vote stays unchanged.
      if (!string.IsNullOrEmpty(Reference?.FeedbackId))
      {
        // The vote is shown at once, before the service replies. If the call returns null, this
        // value is kept.
        Reference.Vote = vote;

        var feedback = new DocumentFeedback
        {
          Id = Reference.FeedbackId,
          DocumentId = Reference?.DocumentId ?? string.Empty,
          DocumentSourceId = Reference?.DocumentSourceId ?? string.Empty,
          Type = DocumentFeedback.FeedbackType.Vote,
          Value = (int)vote
        };

        // The service's stored integer is cast back to the enum, so the vote the server confirmed
        // wins over the local one.
        var result =
          (IdaReferenceDM.VoteValue?)(await _idaFeedbackService.AddOrUpdateDocumentFeedbackAsync(feedback))?.Value;

        if (result != null)
          Reference.Vote = result.Value;
      }
    }

    /// <summary>
    /// Preloads the cached knowledge collections.
    /// </summary>
    private async Task PreloadCachedKnowledgeCollectionsAsync()
    {
      var knowledgeCollectionId = Reference?.GetCollectionId();

      if (knowledgeCollectionId == null)
      {
        return;
      }

      // The single collection id is wrapped in an array to fit the service's batch signature.
      await _knowledgeCollectionService.PreloadCachedKnowledgeCollection(new[] { knowledgeCollectionId });

      // Force a reference changed event.
      OnPropertyChanged(nameof(Reference));
    }

    partial void OnReferenceChanged(IdaReferenceDM? value)
    {
      // The task is discarded, so the setter never waits for the preload. Raising
      // OnPropertyChanged directly does not call this partial method again, so the preload does
      // not loop.
      _ = PreloadCachedKnowledgeCollectionsAsync();
    }
  }
}
