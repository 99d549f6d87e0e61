using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout;

/// <summary>
///     A paginated horizontal gallery of participants.
/// </summary>
public class PaginatedHorizontalGallery : NowComponent
{
    #region Private Members

    /// <summary>
    ///     The scope attribute of the component's stylesheet.
    /// </summary>
    private const string CssScope = "b-qezdxpa9zu";

    /// <summary>
    ///     The currently selected index of participants.
    /// </summary>
    private int _selected = 1;

    /// <summary>
    ///     The currently selected participants.
    /// </summary>
    private List<ParticipantStreamInfo> _selectedItems = new();

    /// <summary>
    ///     Whether the selected items have been updated.
    /// </summary>
    private bool _selectedItemsUpdated = false;

    /// <summary>
    ///     The total number of pages.
    /// </summary>
    private int _totalPages = 1;

    #endregion

    #region Parameters

    /// <summary>
    ///     List of participants in the call.
    /// </summary>
    [Parameter]
    public List<ParticipantStreamInfo>? ParticipantStreamInfos { get; set; }

    /// <summary>
    ///     The featured participant.
    /// </summary>
    [Parameter]
    public ParticipantStreamInfo? FeaturedParticipant { get; set; }

    /// <summary>
    ///     The number of pages shown at the start and end of the pagination control.
    /// </summary>
    [Parameter]
    public int BoundaryCount { get; set; }

    /// <summary>
    ///     The number of pages shown around the current page in the pagination control.
    /// </summary>
    [Parameter]
    public int MiddleCount { get; set; }

    /// <summary>
    ///     The number of visible participants, including featured participant.
    /// </summary>
    [Parameter]
    public int VisibleParticipantLimit { get; set; } = 1;

    #endregion

    #region Injected Services

    /// <summary>
    ///      A reference to <see cref="IParticipantsViewModel"/>
    /// </summary>
    [Inject] private IParticipantsViewModel _participantsViewModel { get; set; } = null!;

    #endregion

    #region Private Properties

    private int _itemsPerPage => FeaturedParticipant is null ? VisibleParticipantLimit : VisibleParticipantLimit - 1;

    /// <summary>
    ///     The style for the paginated gallery.
    /// </summary>
    private string _paginatedAreaStyle => $"flex-grow: 1; min-width: 0; max-width: {_selectedItems.Count * 40}%;";

    #endregion

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "paginated-gallery-container");
        builder.AddAttribute(2, CssScope);

        if (ParticipantStreamInfos != null)
        {
            _totalPages = (int)Math.Ceiling((double)ParticipantStreamInfos.Count / _itemsPerPage);
            if (_totalPages > 0 && _selected > _totalPages)
            {
                _selected = _totalPages;
            }

            int start = (_selected - 1) * _itemsPerPage;
            int end = start + _itemsPerPage;
            _selectedItems = ParticipantStreamInfos.Where((value, index) => index >= start && index < end).ToList();
            if (FeaturedParticipant is not null)
            {
                _selectedItems.Add(FeaturedParticipant);
            }

            _selectedItemsUpdated = true;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "paginated-horizontal-container");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", _paginatedAreaStyle);
            builder.AddAttribute(8, CssScope);
            builder.OpenComponent<ParticipantsGrid>(9);
            builder.AddComponentParameter(10, "ParticipantStreamInfos", _selectedItems);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            if (_totalPages > 1)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "d-flex flex-column align-center");
                builder.AddAttribute(13, CssScope);
                builder.OpenComponent<MudPagination>(14);
                builder.AddComponentParameter(15, "Class", "pa-2");
                builder.AddComponentParameter(16, "id", BuildId("paginationControls"));
                builder.AddComponentParameter(17, "Variant", Variant.Filled);
                builder.AddComponentParameter(18, "Count", _totalPages);
                builder.AddComponentParameter(19, "BoundaryCount", BoundaryCount);
                builder.AddComponentParameter(20, "MiddleCount", MiddleCount);
                builder.AddComponentParameter(21, "Size", Size.Small);
                builder.AddComponentParameter(22, "Selected", _selected);
                builder.AddComponentParameter(23, "SelectedChanged",
                    EventCallback.Factory.Create<int>(this, value => { _selected = value; }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    #endregion

    #region Lifecycle Methods

    /// <inheritdoc />
    /// <summary>
    ///     Called when the component is initialized.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "gridLayout", "paginatedHorizontalGallery" });
    }

    /// <inheritdoc />
    /// <summary>
    ///     Called after the component has been rendered.
    /// </summary>
    /// <param name="firstRender">Whether it is the first render</param>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_selectedItemsUpdated && _selectedItems.Any())
        {
            _selectedItemsUpdated = false;
            var ids = _selectedItems.Select(x => x.Key);
            await _participantsViewModel.RequestRemoteVideoStreamInitializationAsync
            (
                new RemoteVideoStreamInitializationRequest(ids, 1)
            );
        }
    }

    #endregion
}
