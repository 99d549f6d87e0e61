using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout;

/// <summary>
///     A component for displaying the unfeatured participants grid.
///     If the number of participants exceeds the limit, the participants are displayed using pagination.
/// </summary>
public class UnfeaturedParticipants : NowComponent, IDisposable
{
    #region Private Members

    private int _currentPage = 1;
    private int _numPages;
    private List<ParticipantStreamInfo> _selectedParticipants = new();

    #endregion

    #region Parameters

    /// <summary>
    ///     List of participants in the call.
    /// </summary>
    [Parameter] [EditorRequired] public List<ParticipantStreamInfo> Participants { get; set; } = new();

    /// <summary>
    ///     The local participant, shown after the other participants.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ParticipantStreamInfo? LocalParticipant { get; set; }

    /// <summary>
    ///     Width of each participant card.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public int ParticipantWidth { get; set; }

    /// <summary>
    ///     Height of each participant card.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public int ParticipantHeight { get; set; }

    #endregion

    #region Injected Services

    /// <summary>
    ///      A reference to <see cref="IParticipantsViewModel"/>
    /// </summary>
    [Inject] private IParticipantsViewModel participantsViewModel { get; set; } = null!;

    #endregion

    /// <summary>
    ///     The container div that holds the carousel with the participants. Style is set inline.
    /// </summary>
    private string StackStyle => $"width: 100%; height: {StackHeight}px;";

    /// <summary>
    ///     The div that holds the participants in the carousel. Style is set inline.
    /// </summary>
    private string ParticipantsStackStyle =>
        $"width: 100%; height: {ParticipantsHeight}px; background-color: #F5F5F5;";

    /// <summary>
    ///     The pagination controls for the carousel. Style is set inline.
    /// </summary>
    private string PaginationStyle => $"height: {PaginationHeight}px;";

    /// <summary>
    ///     Individual participant card. Style is set inline.
    /// </summary>
    private string ParticipantStyle => $"width: {ParticipantWidth}px; height: {ParticipantHeight}px;";

    /// <summary>
    ///     Total height of the grid.
    /// </summary>
    private int StackHeight => ParticipantsHeight + PaginationHeight;

    /// <summary>
    ///     Height of the carousel holding the participants.
    /// </summary>
    private int ParticipantsHeight => ParticipantHeight + 16;

    /// <summary>
    ///     Height of the pagination controls.
    /// </summary>
    private int PaginationHeight => _numPages <= 1 ? 0 : 34;

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        GetPagination();

        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Style", StackStyle);
        builder.AddComponentParameter(2, "Spacing", 0);
        builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudStack>(5);
            stackBuilder.AddComponentParameter(6, "Row", true);
            stackBuilder.AddComponentParameter(7, "Style", ParticipantsStackStyle);
            stackBuilder.AddComponentParameter(8, "Spacing", 2);
            stackBuilder.AddComponentParameter(9, "Justify", (Justify?)Justify.Center);
            stackBuilder.AddComponentParameter(10, "AlignItems", (AlignItems?)AlignItems.Center);
            stackBuilder.AddComponentParameter(11, "ChildContent", (RenderFragment)(participantsBuilder =>
            {
                foreach (ParticipantStreamInfo participant in _selectedParticipants)
                {
                    participantsBuilder.OpenElement(12, "div");
                    participantsBuilder.AddAttribute(13, "style", ParticipantStyle);
                    participantsBuilder.SetKey(participant.Key);
                    participantsBuilder.OpenComponent<ParticipantCard>(14);
                    participantsBuilder.AddComponentParameter(15, "ParticipantStreamInfo", participant);
                    participantsBuilder.CloseComponent();
                    participantsBuilder.CloseElement();
                }

                if (LocalParticipant is not null)
                {
                    participantsBuilder.OpenElement(16, "div");
                    participantsBuilder.AddAttribute(17, "style", ParticipantStyle);
                    participantsBuilder.SetKey(LocalParticipant.Key);
                    participantsBuilder.OpenComponent<ParticipantCard>(18);
                    participantsBuilder.AddComponentParameter(19, "ParticipantStreamInfo", LocalParticipant);
                    participantsBuilder.CloseComponent();
                    participantsBuilder.CloseElement();
                }
            }));
            stackBuilder.CloseComponent();

            if (_numPages > 1)
            {
                stackBuilder.OpenComponent<MudPagination>(20);
                stackBuilder.AddComponentParameter(21, "id", BuildId("unfeaturedPagination"));
                stackBuilder.AddComponentParameter(22, "Style", PaginationStyle);
                stackBuilder.AddComponentParameter(23, "Variant", Variant.Filled);
                stackBuilder.AddComponentParameter(24, "Count", _numPages);
                stackBuilder.AddComponentParameter(25, "Size", Size.Small);
                stackBuilder.AddComponentParameter(26, "Selected", _currentPage);
                stackBuilder.AddComponentParameter(27, "SelectedChanged",
                    EventCallback.Factory.Create<int>(this, value => { _currentPage = value; }));
                stackBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Private Methods

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "gridLayout", "unfeaturedParticipants" });

        StartProcessingBreakpointChanges(null);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        base.Dispose();
    }

    private void GetPagination()
    {
        int maxItems = ParticipantGalleryHelper.GetMaxHorizontalGalleryItems(LayoutViewModel.CurrentBreakpoint);
        if (LocalParticipant != null)
        {
            maxItems -= 1;
        }

        int newNumPages = (int)Math.Ceiling((double)Participants.Count / maxItems);
        int newCurrentPage = _currentPage;
        //make sure current page is valid
        if (newCurrentPage < 1) newCurrentPage = 1;
        else if (newCurrentPage > newNumPages) newCurrentPage = newNumPages;
        int start = (newCurrentPage - 1) * maxItems;
        int end = start + maxItems;

        List<ParticipantStreamInfo> newSelectedParticipants =
            Participants.Where((value, index) => index >= start && index < end).ToList();

        // Only update if there is a change
        if (newNumPages != _numPages || newCurrentPage != _currentPage || !newSelectedParticipants.SequenceEqual(_selectedParticipants))
        {
            _numPages = newNumPages;
            _currentPage = newCurrentPage;
            _selectedParticipants = newSelectedParticipants;

            var ids = _selectedParticipants.Select(x => x.Key);
            _ = Task.Run(async () =>
            {
                await participantsViewModel.RequestRemoteVideoStreamInitializationAsync
                (
                    new RemoteVideoStreamInitializationRequest(ids, 0)
                );
            });
        }
    }

    #endregion
}
