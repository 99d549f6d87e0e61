/*
 * Declares what a call-details view of a knowledge collection exposes: ids that select the
 * collection, call and call summary, the loaded collection and call details, participants, and
 * media lists. It also exposes commands to target the active call or filter call media, plus
 * read-only flags for showing and editing end-of-call notes.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionCallDetailsViewModel : IViewModelBase, INotifyPropertyChanged
{
    public string CurrentKnowledgeCollectionId { get; set; }
    public string CurrentCallId { get; set; }
    public string CurrentCallSummaryId { get; set; }
    public bool CanShowEndOfCallNotes { get; }
    public bool CanEditEndOfCallNotes { get; }

    public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; }
    public CallDetailsDM? CurrentCallDetails { get; set; }
    /// <summary>
    /// Elements are nullable, so any participant entry may be null.
    /// </summary>
    public List<ContactDM?> CallParticipants { get; set; }
    public List<ImageKnowledgeItemDM> CallImages { get; }
    public List<VideoRecordingKnowledgeItemDM> CallVideoRecordings { get; }
    public List<KnowledgeItemDM> CallFilteredMedia { get; }
    public List<KnowledgeItemDM> CollectionFilteredMedia { get; }

    public IRelayCommand SetForActiveCallCommand { get; }
    public IRelayCommand<KnowledgeCollectionCallMediaFilters> SetCallMediaFilterCommand { get; }

    public bool IsActiveCall { get; }

    /// <summary>
    /// Separate from the read-only flags above, so callers can request end-of-call-notes state
    /// explicitly.
    /// </summary>
    void NotifyShowEndOfCallNotes();
}
