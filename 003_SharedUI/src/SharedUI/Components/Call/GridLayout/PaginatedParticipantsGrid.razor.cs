using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout;

/// <summary>
///     A paginated grid of participants.
/// </summary>
public class PaginatedParticipantsGrid : NowComponent
{
    #region Private Members

    /// <summary>
    ///     The scope attribute of the component's stylesheet.
    /// </summary>
    private const string CssScope = "b-do44oary7m";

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
    ///     The number of participants to display per page.
    /// </summary>
    [Parameter]
    public int ItemsPerPage { get; set; } = 6;

    #endregion

    #region Injected Services

    /// <summary>
    ///      A reference to <see cref="IParticipantsViewModel"/>
    /// </summary>
    [Inject] private IParticipantsViewModel _participantsViewModel { get; set; } = null!;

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
            _totalPages = (int)Math.Ceiling((double)ParticipantStreamInfos.Count / ItemsPerPage);
            if (_totalPages > 0 && _selected > _totalPages)
            {
                _selected = _totalPages;
            }

            int start = (_selected - 1) * ItemsPerPage;
            int end = start + ItemsPerPage;
            _selectedItems = ParticipantStreamInfos.Where((value, index) => index >= start && index < end).ToList();
            _selectedItemsUpdated = true;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "paginated-grid-container");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "flex-grow: 1; min-height: 0;");
            builder.AddAttribute(8, CssScope);
            builder.OpenComponent<ParticipantsGrid>(9);
            builder.AddComponentParameter(10, "ParticipantStreamInfos", _selectedItems);
            builder.CloseComponent();
            builder.CloseElement();

            if (FeaturedParticipant is not null)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "style", "height: 20%; display: flex; flex-direction: row; justify-content: center;");
                builder.AddAttribute(13, CssScope);
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "style", "max-width: 40%;");
                builder.AddAttribute(16, CssScope);
                builder.OpenComponent<ParticipantCard>(17);
                builder.AddComponentParameter(18, "ParticipantStreamInfo", FeaturedParticipant);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            if (_totalPages > 1)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "d-flex flex-column align-center");
                builder.AddAttribute(21, CssScope);
                builder.OpenComponent<MudPagination>(22);
                builder.AddComponentParameter(23, "Class", "pa-2");
                builder.AddComponentParameter(24, "id", BuildId("paginationControls"));
                builder.AddComponentParameter(25, "Variant", Variant.Filled);
                builder.AddComponentParameter(26, "Count", _totalPages);
                builder.AddComponentParameter(27, "BoundaryCount", BoundaryCount);
                builder.AddComponentParameter(28, "MiddleCount", MiddleCount);
                builder.AddComponentParameter(29, "Size", Size.Small);
                builder.AddComponentParameter(30, "Selected", _selected);
                builder.AddComponentParameter(31, "SelectedChanged",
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
        InitializeTracking("call", new[] { "gridLayout", "paginatedParticipantsGrid" });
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
                new RemoteVideoStreamInitializationRequest(ids, 0)
            );
        }
    }

    #endregion
}
