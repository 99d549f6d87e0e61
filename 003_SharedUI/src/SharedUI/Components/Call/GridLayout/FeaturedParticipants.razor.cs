/*
 * Shows one page of call participants as absolutely positioned video cards inside a panel of fixed
 * height, with a pager when more than one page is needed. On every render, GetPagination takes the
 * slice for the current page, sized by the breakpoint's grid limit. When that slice changes, it
 * asks the participants view model to initialize those remote video streams. LayoutParticipants
 * then builds one CSS style string per visible participant. It lays out a single grid when all
 * cards share an orientation, and otherwise searches top/bottom and side-by-side splits of the
 * panel for the pair of grids with the largest card area. The render loop pairs
 * _selectedParticipants with _participantStyles by index, so both lists must match in order and
 * length.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Size = System.Drawing.Size;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout;
public partial class FeaturedParticipants : NowComponent, IDisposable
{
	/// <summary>
	/// Used only to request initialization of the remote video streams for the visible page.
	/// </summary>
	[Inject]
	private IParticipantsViewModel participantsViewModel { get; set; }

	/// <summary>
	/// Full participant list; its order sets which participants land on which page.
	/// </summary>
	[Parameter]
	[EditorRequired]
	public List<ParticipantStreamInfo> Participants { get; set; } = [];

    /// <summary>
    /// Gap in pixels between cards and around the grid edges; a grid of n columns loses (n + 1)
    /// times this from its width.
    /// </summary>
    private const int ParticipantPadding = 8;
    /// <summary>
    /// Page count from the last GetPagination call; it is 0 before the first render, which also
    /// keeps PaginationHeight at 0.
    /// </summary>
    private int _numPages = 0;
    /// <summary>
    /// One-based page number, two-way bound to the pager and clamped in GetPagination.
    /// </summary>
    private int _currentPage = 1;

	/// <summary>
	/// Visible slice of Participants; GetPagination compares it with SequenceEqual to detect a
	/// change.
	/// </summary>
	private List<ParticipantStreamInfo> _selectedParticipants = [];
	/// <summary>
	/// CSS position strings, index-aligned with _selectedParticipants.
	/// </summary>
	private List<string> _participantStyles = [];

	[Parameter]
	[EditorRequired]
	public int Width { get; set; }

	[Parameter]
	[EditorRequired]
	public int Height { get; set; }

	private string StackStyle => $"width: 100%; height: {Height}px;";
	private string PaperStyle => $"position: relative; background-color: #F5F5F5;";

	private string ParticipantsHeightStr => $"{ParticipantsHeight}px";
	private string PaginationStyle => $"height: {PaginationHeight}px;";

	/// <summary>
	/// Card area height after the pager row is reserved; for example, Height 600 with several pages
	/// gives 558.
	/// </summary>
	private int ParticipantsHeight => Height - PaginationHeight;
	private int PaginationHeight => _numPages > 1 ? 42 : 0;

	/// <summary>
	/// Pagination and layout are recomputed on every render before markup is emitted, so new Width,
	/// Height, Participants or breakpoint values take effect on the next render.
	/// </summary>
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		// Must run before LayoutParticipants, because the layout reads _selectedParticipants and
		// ParticipantsHeight depends on _numPages.
		GetPagination();
		LayoutParticipants();
		__builder.OpenComponent<global::MudBlazor.MudStack>(0);
		__builder.AddComponentParameter(1, "Style", (object)StackStyle);
		__builder.AddComponentParameter(2, "Spacing", (object)0);
		__builder.AddComponentParameter(3, "AlignItems", (object)((global::MudBlazor.AlignItems?)(global::MudBlazor.AlignItems.Center)));
		global::Microsoft.AspNetCore.Components.RenderFragment __arg1 = delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
		{
			__builder2.OpenComponent<global::MudBlazor.MudPaper>(5);
			__builder2.AddComponentParameter(6, "Elevation", (object)0);
			__builder2.AddComponentParameter(7, "Width", (object)("100%"));
			__builder2.AddComponentParameter(8, "Height", (object)(ParticipantsHeightStr));
			__builder2.AddComponentParameter(9, "Style", (object)(PaperStyle));
			global::Microsoft.AspNetCore.Components.RenderFragment __arg2 = delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
			{
                // Cards are drawn only when every visible participant has a style; when layout
                // returned early (zero size or empty page), the styles may not line up with the
                // current slice.
                if (_selectedParticipants.Count == _participantStyles.Count)
                {
					for (int i = 0; i < _selectedParticipants.Count; i++)
					{
						var participant = _selectedParticipants[i];
						var style = _participantStyles[i];
						__builder3.OpenElement(11, "div");
						__builder3.AddAttribute(12, "style", style);
						// Keying by participant Key lets Blazor keep each card component across
						// re-renders and reorders instead of rebuilding it.
						__builder3.SetKey(participant.Key);
						__builder3.OpenComponent<ParticipantCard>(13);
						__builder3.AddComponentParameter(14, "ParticipantStreamInfo", (object)participant);
						__builder3.CloseComponent();
						__builder3.CloseElement();
					}
                }
			};
			__builder2.AddAttribute(10, "ChildContent", __arg2);
			__builder2.CloseComponent();
			if (_numPages > 1) 
			{
				__builder2.OpenComponent<global::MudBlazor.MudPagination>(15);
				__builder2.AddComponentParameter(16, "id", BuildId("featuredPagination"));
				__builder2.AddComponentParameter(17, "Style", (object)(PaginationStyle));
				__builder2.AddComponentParameter(18, "Variant", (object)((global::MudBlazor.Variant)(global::MudBlazor.Variant.Filled)));
				__builder2.AddComponentParameter(19, "Count", (object)(_numPages));
				__builder2.AddComponentParameter(20, "Size", (object)((global::MudBlazor.Size)(global::MudBlazor.Size.Small)));
				__builder2.AddComponentParameter(21, "Selected", (object)(_currentPage));
				// Picking a page writes _currentPage; the re-render that follows recomputes the
				// slice and layout.
				__builder2.AddComponentParameter(22, "SelectedChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _currentPage = __value, _currentPage)));
				__builder2.CloseComponent();
			}
		};
		__builder.AddAttribute(4, "ChildContent", __arg1);
		__builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		// Registers tracking under the call grid-layout path and starts the base component's
		// breakpoint processing, which feeds LayoutViewModel.CurrentBreakpoint used for page size.
		InitializeTracking("call", ["gridLayout", "featuredParticipants"]);
		StartProcessingBreakpointChanges();
	}
	public new void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Example: 10 participants with a grid limit of 4 give ceil(2.5) = 3 pages, and page 3 takes
	/// indices 8 to 11, which yields 2 cards. If the list shrinks to 5 while on page 3, the page
	/// clamps to 2. An empty list gives 0 pages, so the page clamps to 0 and the slice is empty.
	/// </summary>
	void GetPagination()
	{
        // Get current page slice of participants
        var maxGridItems = ParticipantGalleryHelper.GetMaxGridItems(LayoutViewModel.CurrentBreakpoint);
        int numPages = (int)Math.Ceiling((double)Participants.Count / maxGridItems);

        // Ensure current page not out of range
        int currentPage = _currentPage;
        if (currentPage < 1)
            currentPage = 1;
        else if (currentPage > numPages)
            currentPage = numPages;
        int start = (currentPage - 1) * maxGridItems;
        int end = start + maxGridItems;

        // The index-aware Where keeps the contiguous range [start, end); any end past the list is
        // simply cut off.
        var selectedParticipants = Participants.Where((value, index) => index >= start && index < end).ToList();
        // Fields are updated and streams requested only when the page count, page or slice
        // contents differ, so repeated renders of the same page send no new request.
        if (numPages != _numPages || currentPage != _currentPage || !selectedParticipants.SequenceEqual(_selectedParticipants))
        {
            _numPages = numPages;
            _currentPage = currentPage;
            _selectedParticipants = selectedParticipants;
            var ids = _selectedParticipants.Select(x => x.Key);
            // The request runs on the thread pool without being awaited, so rendering never waits
            // for stream setup.
            _ = Task.Run(async () =>
            {
                await participantsViewModel.RequestRemoteVideoStreamInitializationAsync(
                    new RemoteVideoStreamInitializationRequest(ids, 0));
            });
        }
    }

    void LayoutParticipants()
	{
		// Returns before touching _participantStyles, leaving the previous styles in place.
		if (_selectedParticipants.Count == 0 || Width <= 0 || ParticipantsHeight <= 0)
        {
			return;
        }

		// A ratio of exactly 1 lands in neither list; such participants are placed below,
		// depending on which branch runs.
		List<ParticipantStreamInfo> landscapeParticipants = _selectedParticipants.FindAll(p => p.VideoAspectRatio > 1);
		List<ParticipantStreamInfo> portraitParticipants = _selectedParticipants.FindAll(p => p.VideoAspectRatio < 1);
		
		double landscapeAspectRatio = 1;
		foreach (var participant in landscapeParticipants)
		{
			// Only participants with stream info can raise the group ratio; others still join the
			// group.
			if (participant.VideoStreamInfo != null && participant.VideoAspectRatio > landscapeAspectRatio)
			{
				// Use the largest landscape aspect ratio so that videos with pillar bars appear as full screen rather than scaled down.
				landscapeAspectRatio = participant.VideoAspectRatio;
			}
		}
		if (landscapeAspectRatio == 1)
		{
			// No participant has a landscape aspect ratio so use 16:9 (instead of 1:1).
            landscapeAspectRatio = 16.0 / 9.0;
        }

		double portraitAspectRatio = 1;
        foreach (var participant in portraitParticipants)
        {
            if (participant.VideoStreamInfo != null && participant.VideoAspectRatio < portraitAspectRatio)
            {
                // Use the smallest portrait aspect ratio so that videos with letter bars appear fit column width rather than scaled down.
                portraitAspectRatio = participant.VideoAspectRatio;
            }
        }
        if (portraitAspectRatio == 1)
        {
            // No participant has a portrait aspect ratio so use 9:16 (instead of 1:1).
            portraitAspectRatio = 9.0 / 16.0;
        }

        // Also taken when every participant has ratio 1: both lists are empty, so the portrait
        // ratio of 9:16 is used for the whole page.
        if (landscapeParticipants.Count == 0 || portraitParticipants.Count == 0)
		{
            // All the participants have the same orientation so lay them out at the best size.
            LayoutSameOrientation(landscapeParticipants.Count != 0 ? landscapeAspectRatio : portraitAspectRatio);
            return;
        }

        // There are both landscape and portrait participants so analyze layouts.
        portraitParticipants.AddRange(_selectedParticipants.FindAll(p => p.VideoAspectRatio == 1));
        LayoutDifferentOrientations(landscapeParticipants, landscapeAspectRatio, portraitParticipants, portraitAspectRatio);
	}

	/// <summary>
	/// One grid over the whole card area, centered.
	/// </summary>
	void LayoutSameOrientation(double aspectRatio)
	{
        // Get the number of rows, columns and the size that best fits the panel.
        var (rows, columns, size) = GetParticipantSize(Width, ParticipantsHeight, _selectedParticipants, aspectRatio);

        // Center participants.
        _participantStyles = GetParticipantStyles(new Rectangle(0, 0, Width, ParticipantsHeight), _selectedParticipants, rows, columns, size, aspectRatio);
    }

	/// <summary>
	/// Tries bands in steps of spacer pixels and keeps the split whose landscape and portrait cards
	/// together cover the most area. It never lets either band shrink below minAffinity pixels.
	/// </summary>
	void LayoutDifferentOrientations(
		List<ParticipantStreamInfo> landscapeParticipants,
		double landscapeAspectRatio,
		List<ParticipantStreamInfo> portraitParticipants,
		double portraitAspectRatio)
	{
        bool useTopSideLayout = true;
        int bestLandscapeRows = 0;
        int bestLandscapeCols = 0;
        Size bestLandscapeSize = new Size(0, 0);
        int bestPortraitRows = 0;
        int bestPortraitCols = 0;
        Size bestPortraitSize = new Size(0, 0);
        int bestTotalArea = 0;
        int spacer = 20; // Adjust this value to control how many pixels to change per iteration.
		int minAffinity = 60;
        // Top/bottom split: landscape cards get a band of height h, and portrait cards get the
        // rest. With ParticipantsHeight 558, h runs 60, 80, and so on up to 480.
        for (int h = minAffinity; h < ParticipantsHeight - minAffinity; h += spacer)
		{
            var (landscapeRows, landscapeCols, landscapeSize) = GetParticipantSize(Width, h, landscapeParticipants, landscapeAspectRatio);
            var (portraitRows, portraitCols, portraitSize) = GetParticipantSize(Width, ParticipantsHeight - h, portraitParticipants, portraitAspectRatio);
            int totalArea = (landscapeSize.Width * landscapeSize.Height) + (portraitSize.Width * portraitSize.Height);
			// Despite its name, this is the ratio of one landscape card's area to one portrait
			// card's area; requiring 0.8 to 1.2 keeps either group from dwarfing the other. A zero
			// portrait area gives infinity or NaN, which fails the check.
			double widthRatio = (double)(landscapeSize.Width * landscapeSize.Height) / (double)(portraitSize.Width * portraitSize.Height);
			if (totalArea > bestTotalArea && widthRatio >= .8 && widthRatio <= 1.2)
			{
                bestTotalArea = totalArea;
				bestLandscapeRows = landscapeRows;
                bestLandscapeCols = landscapeCols;
                bestLandscapeSize = landscapeSize;
                bestPortraitRows = portraitRows;
                bestPortraitCols = portraitCols;
                bestPortraitSize = portraitSize;
                useTopSideLayout = true;
            }
        }
        // Side-by-side split; a candidate must beat the best area strictly, so a tie keeps the
        // earlier top/bottom choice.
        for (int w = minAffinity; w < Width - minAffinity; w += spacer)
        {
            var (landscapeRows, landscapeCols, landscapeSize) = GetParticipantSize(w, ParticipantsHeight, landscapeParticipants, landscapeAspectRatio);
            var (portraitRows, portraitCols, portraitSize) = GetParticipantSize(Width - w, ParticipantsHeight, portraitParticipants, portraitAspectRatio);
            int totalArea = (landscapeSize.Width * landscapeSize.Height) + (portraitSize.Width * portraitSize.Height);
            double widthRatio = (double)(landscapeSize.Width * landscapeSize.Height) / (double)(portraitSize.Width * portraitSize.Height);
            if (totalArea > bestTotalArea && widthRatio >= .8 && widthRatio <= 1.2)
            {
                bestTotalArea = totalArea;
                bestLandscapeRows = landscapeRows;
                bestLandscapeCols = landscapeCols;
                bestLandscapeSize = landscapeSize;
                bestPortraitRows = portraitRows;
                bestPortraitCols = portraitCols;
                bestPortraitSize = portraitSize;
                useTopSideLayout = false;
            }
        }

        // The best column counts stay 0 only when no split passed the test; then the area is
        // halved, with the landscape band on top (an odd height such as 559 gives 279 and 280).
        if (bestLandscapeCols == 0 || bestPortraitCols == 0)
        {
            (bestLandscapeRows, bestLandscapeCols, bestLandscapeSize) = GetParticipantSize(Width, ParticipantsHeight / 2, landscapeParticipants, landscapeAspectRatio);
            (bestPortraitRows, bestPortraitCols, bestPortraitSize) = GetParticipantSize(Width, ParticipantsHeight - ParticipantsHeight / 2, portraitParticipants, portraitAspectRatio);
            useTopSideLayout = true;
        }

		List<string> landscapeStyles = [];
        List<string> portraitStyles = [];
		if (useTopSideLayout)
		{
            // Each band's height counts one padding per row, and the whole block is centered
            // vertically. Example: 2 landscape rows of 150 give 316, and 1 portrait row of 200
            // gives 208. That totals 532 with the extra padding, so in 558 the block starts at 13.
            int participantsHeight = (bestLandscapeSize.Height + ParticipantPadding) * bestLandscapeRows;
            int portraitParticipantsHeight = (bestPortraitSize.Height + ParticipantPadding) * bestPortraitRows;
            int participantsTotalHeight = participantsHeight + portraitParticipantsHeight + ParticipantPadding;
			int participantsTop = (ParticipantsHeight - participantsTotalHeight) / 2;
            Rectangle landscapeArea = new Rectangle(
				0, participantsTop,
				Width, participantsHeight + ParticipantPadding);
            Rectangle portraitArea = new Rectangle(
                0, participantsTop + participantsHeight,
                Width, portraitParticipantsHeight + ParticipantPadding);
			landscapeStyles = GetParticipantStyles(landscapeArea, landscapeParticipants, bestLandscapeRows, bestLandscapeCols, bestLandscapeSize, landscapeAspectRatio);
			portraitStyles = GetParticipantStyles(portraitArea, portraitParticipants, bestPortraitRows, bestPortraitCols, bestPortraitSize, portraitAspectRatio);
        }
		else
		{
            // Same as the stacked case, but band widths per column are summed and the block is
            // centered horizontally.
            int participantsWidth = (bestLandscapeSize.Width + ParticipantPadding) * bestLandscapeCols;
            int portraitParticipantsWidth = (bestPortraitSize.Width + ParticipantPadding) * bestPortraitCols;
            int participantsTotalWidth = participantsWidth + portraitParticipantsWidth + ParticipantPadding;
            int participantsLeft = (Width - participantsTotalWidth) / 2;
            Rectangle landscapeArea = new Rectangle(
				participantsLeft, 0,
				participantsWidth + ParticipantPadding, ParticipantsHeight);
            Rectangle portraitArea = new Rectangle(
				participantsLeft + participantsWidth, 0,
                portraitParticipantsWidth + ParticipantPadding, ParticipantsHeight);
			landscapeStyles = GetParticipantStyles(landscapeArea, landscapeParticipants, bestLandscapeRows, bestLandscapeCols, bestLandscapeSize, landscapeAspectRatio);
            portraitStyles = GetParticipantStyles(portraitArea, portraitParticipants, bestPortraitRows, bestPortraitCols, bestPortraitSize, portraitAspectRatio);
        }

		// Select styles for participants in the same order as _selectedParticipants.
		_participantStyles.Clear();
		// The render pairs by index, so styles are rebuilt in _selectedParticipants order from
		// each group's own ordering.
		foreach (ParticipantStreamInfo participant in _selectedParticipants)
		{
			int index = landscapeParticipants.IndexOf(participant);
            if (index != -1)
			{
				_participantStyles.Add(landscapeStyles[index]);
            }
			else
			{
                // Anyone not in the landscape group was added to the portrait group above, so this
                // lookup finds them.
                index = portraitParticipants.IndexOf(participant);
                _participantStyles.Add(portraitStyles[index]);
            }
        }
    }

	(int numRows, int numColumns, Size size) GetParticipantSize(
		int participantsWidth,
		int participantsHeight,
		List<ParticipantStreamInfo> participants,
        double aspectRatio)
	{
        // Tries every column count from 1 to the participant count and keeps the largest card
        // area, with ties going to fewer columns. Example: 4 cards at 16:9 in 1000x558. One column
        // gives 247x139, 2 give 496x279, 3 give 333x187 and 4 give 250x140, so 2 columns and 2
        // rows win. After padding, the 976x534 area yields 474x267.
        int numColumns = 1;
        Size participantSize = GetParticipantSize(participantsWidth, participantsHeight, 1, participants, aspectRatio);
		int maxArea = participantSize.Width * participantSize.Height;

        // Loop through numParticipants to find the best fit.
        for (int p = 2; p <= participants.Count; p++)
        {
            participantSize = GetParticipantSize(participantsWidth, participantsHeight, p, participants, aspectRatio);
            int area = participantSize.Width * participantSize.Height;
            if (area > maxArea)
            {
                maxArea = area;
                numColumns = p;
            }
        }

        // Rows are a ceiling division, so a partial last row counts.
        int numRows = participants.Count / numColumns;
        if (participants.Count % numColumns != 0)
            numRows++; // Account for remainder in last row.

        // Padding is removed only for the final size, so the choice of column count ignores the
        // gaps.
        participantsWidth -= (numColumns + 1) * ParticipantPadding;
        participantsHeight -= (numRows + 1) * ParticipantPadding;
        participantSize = GetParticipantSize(participantsWidth, participantsHeight, numColumns, participants, aspectRatio);

		return (numRows, numColumns, participantSize);
    }

    Size GetParticipantSize(
        int participantsWidth,
        int participantsHeight,
        int numColumns,
        List<ParticipantStreamInfo> participants,
        double aspectRatio)
    {
        // Ceiling division, as in the caller, so a short last row still takes a full row of
        // height.
        int numRows = participants.Count / numColumns;
        if (participants.Count % numColumns != 0)
            numRows++; // Account for remainder in last row.

        // Fits the cell to the column width first, then shrinks it to the height if the rows
        // overflow; both branches keep the aspect ratio, truncating to whole pixels.
        int width = participantsWidth / numColumns;
        int height = (int)(width / aspectRatio);

        if (height * numRows > participantsHeight)
        {
            // Resize to fit height of column.
            height = participantsHeight / numRows;
            width = (int)(height * aspectRatio);
        }
        return new Size(width, height);
    }

    /// <summary>
    /// Builds absolute CSS boxes for a grid centered in area, returned in the same order as
    /// participants. Landscape groups narrow each card to its own video ratio at cell height; other
    /// groups shorten it to its ratio at cell width. Either way the card stays centered in its
    /// cell, and cards without stream info use the group ratio.
    /// </summary>
    List<string> GetParticipantStyles(
        Rectangle area,
        List<ParticipantStreamInfo> participants,
		int numRows,
        int numColumns,
		Size participantSize,
		double aspectRatio)
    {
		List<string> styles = [];

        // Centers the grid with its gaps; the per-card padding added later completes it. Example:
        // width 1000 with 2 columns of 474 gives (1000 - 964 - 8) / 2 = 14. The cards then start
        // at 22 and 504, leaving 22 on the right. The single-column form (1000 - 474) / 2 - 8 =
        // 255 becomes 263 on both sides.
        int left = area.Left + (numColumns == 1 ? (area.Width - participantSize.Width) / 2 - ParticipantPadding : (area.Width - numColumns * (participantSize.Width + ParticipantPadding) - ParticipantPadding) / 2);
        int top = area.Top + (numRows == 1 ? (area.Height - participantSize.Height) / 2 - ParticipantPadding : (area.Height - numRows * (participantSize.Height + ParticipantPadding) - ParticipantPadding) / 2);
        int row = 0;
        int column = 0;
        foreach (var participant in participants)
        {
            int participantTop = top + row * (participantSize.Height + ParticipantPadding) + ParticipantPadding;
            int participantLeft = left + column * (participantSize.Width + ParticipantPadding) + ParticipantPadding;
			int width = participantSize.Width;
            int height = participantSize.Height;
            if (aspectRatio > 1)
			{
				width = (int)(participantSize.Height * (participant.VideoStreamInfo != null ? participant.VideoAspectRatio : aspectRatio));
				participantLeft += (participantSize.Width - width) / 2;
			}
			else
			{
				height = (int)(participantSize.Width / (participant.VideoStreamInfo != null ? participant.VideoAspectRatio : aspectRatio));
                participantTop += (participantSize.Height - height) / 2;
            }
            styles.Add($"position: absolute; top: {participantTop}px; left: {participantLeft}px; width: {width}px; height: {height}px;");

            // Wraps to the next row after numColumns cards.
            column = (column + 1) % numColumns;
            if (column == 0)
            {
                row++;
                // Entering the last row re-centers left for its shorter count; for example, 5
                // cards in 3 columns re-center the second row for 2 cards.
                if (row == numRows - 1)
                {
                    // Second to last row so center it over last row if it is not full.
                    var lastRowCount = participants.Count % numColumns;
                    if (lastRowCount != 0)
                        left = area.Left + (lastRowCount == 1 ? (area.Width - participantSize.Width) / 2 - ParticipantPadding : (area.Width - lastRowCount * (participantSize.Width + ParticipantPadding) - ParticipantPadding) / 2);
                }
            }
        }

		return styles;
    }
}
