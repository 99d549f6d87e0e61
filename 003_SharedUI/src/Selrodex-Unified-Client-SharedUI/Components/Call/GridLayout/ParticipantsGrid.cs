using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
    /// <summary>
    /// Component used to show a grid of participants in the call.
    /// For the proper height and spacing to be set, the root container that this component is placed in should have a defined height 
    /// and display: flex (or display grid).
    /// </summary>
    public class ParticipantsGrid : NowComponent, IDisposable
    {
        [Inject]
        private IJSRuntime JS { get; set; }
        private record Size(int Width, int Height);

        /// <summary>
        /// List of participants to show in the grid. This MUST be mantained as a list so it can be counted and keyed properly.
        /// </summary>
        [Parameter]
        public List<ParticipantStreamInfo>? ParticipantStreamInfos { get; set; }

        /// <summary>
        /// The minimum number of items to show in the grid. If the number of participants is less than this value, the remaining spaces in the grid will be filled with empty placeholders.
        /// This feature is necessary to reproduce both the shape and aspect ratio that Teams/Zoom have for grids with a fixed minimum number of items.
        /// </summary>
        [Parameter]
        public int MinimumItemCount { get; set; } = 0;

        /// <summary>
        /// Gap between grid items. This value will be part of the calculations to decide both the number of rows and columns, 
        /// and the size of each grid item.
        /// </summary>
        private const int GridGap = 8;

        /// <summary>
        /// Size of the grid container. This value will be updated with the onresized JS observer
        /// </summary>
        private Size _gridContainerSize = new(0, 0);

        /// <summary>
        /// Size of each grid item based on the best number of rows and columns.
        /// </summary>
        private Size _standardGridItemSize = new(0, 0);

        /// <summary>
        /// Size of each grid item in the last row, usually bigger than the rest.
        /// </summary>
        private Size _stretchGridItemSize = new(0, 0);

        private GridHelper.GridProperties _gridProperties = new(0, 0);

        private readonly GridHelper.GridProperties InvalidGridProperties = new(0, 0);

        private ElementReference? _gridContainer;


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "grid-container");
            __builder.AddAttribute(2, "b-ufm376u9nz");
            __builder.AddElementReferenceCapture(3, value => _gridContainer = value);
            if (ParticipantStreamInfos != null)
            {
                __builder.OpenComponent<CascadingValue<GridHelper.GridProperties>>(4);
                __builder.AddComponentParameter(5, "Value", _gridProperties);
                __builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    for (int i = 0; i < (ParticipantStreamInfos.Count); i++)
                    {
                        __builder2.OpenElement(7, "div");
                        __builder2.AddAttribute(8, "style", GetGridItemStyle(i));
                        __builder2.AddAttribute(9, "b-ufm376u9nz");
                        __builder2.SetKey(ParticipantStreamInfos[i].Key);
                        __builder2.OpenComponent<Selrodex.UnifiedClient.SharedUI.Components.Call.Shared.ParticipantCard>(10);
                        __builder2.AddComponentParameter(11, "ParticipantStreamInfo", ParticipantStreamInfos[i]);
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                }));
                __builder.CloseComponent();

                if (MinimumItemCount > ParticipantStreamInfos.Count)
                {
                    for (int i = 0; i < MinimumItemCount - ParticipantStreamInfos.Count; i++)
                    {
                        var dummyKey = "placeholder" + i;
                        __builder.OpenElement(12, "div");
                        __builder.AddAttribute(13, "style", GetGridItemStyle(i + ParticipantStreamInfos.Count));
                        __builder.AddAttribute(14, "b-ufm376u9nz");
                        __builder.SetKey(dummyKey);
                        __builder.CloseElement();
                    }
                }
            }
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", [ "gridLayout", "participantsGrid" ]);
        }

        protected override void OnParametersSet()
        {
            CalculateGridProperties();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (_gridContainer.HasValue)
                {
                    await StartProcessingSizeChangesAsync(_gridContainer!.Value, CheckAndUpdateDimensionsAsync );
                }
            }
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        private void CheckAndUpdateDimensionsAsync()
        {
            int newHeight = (int)ResizeElementRect.Height;
            int newWidth = (int)ResizeElementRect.Width;
            if (newHeight > 0 && newWidth > 0)
            {
                if (newHeight != _gridContainerSize.Height || newWidth != _gridContainerSize.Width)
                {
                    _gridContainerSize = _gridContainerSize with { Height = newHeight, Width = newWidth };
                    CalculateGridProperties();
                }
            }
        }

        private void CalculateGridProperties()
        {
            if (_gridContainer != null)
            {
                int count = (ParticipantStreamInfos?.Count < MinimumItemCount ? MinimumItemCount : ParticipantStreamInfos?.Count) ?? 0;
                var newGridProperties = GridHelper.CalculateGridProperties(_gridContainerSize.Width, _gridContainerSize.Height, count);
                if (newGridProperties != InvalidGridProperties)
                {
                    _gridProperties = newGridProperties;

                    int standardGridItemWidth = (int)Math.Round((_gridContainerSize.Width - (GridGap * Math.Max(_gridProperties.NumColumns - 1, 0))) / (float)_gridProperties.NumColumns);
                    int standardGridItemHeight = (int)Math.Round((_gridContainerSize.Height - (GridGap * Math.Max(_gridProperties.NumRows - 1, 0))) / (float)_gridProperties.NumRows);
                    _standardGridItemSize = _standardGridItemSize with { Width = standardGridItemWidth, Height = standardGridItemHeight };

                    int residue = count % _gridProperties.NumColumns;
                    if (residue > 0)
                    {
                        int stretchGridItemWith = (int)Math.Round((_gridContainerSize.Width - (GridGap * Math.Max(residue - 1, 0))) / (float)residue);
                        _stretchGridItemSize = _stretchGridItemSize with { Width = stretchGridItemWith, Height = standardGridItemHeight };
                    }
                    else
                    {
                        _stretchGridItemSize = _standardGridItemSize;
                    }
                }

                InvokeStateHasChanged(); 
            }
        }

        private string GetGridItemStyle(int itemNumber)
        {
            Size size = _standardGridItemSize;
            if (_gridContainer!=null && _gridProperties != InvalidGridProperties && itemNumber / _gridProperties.NumColumns >= (_gridProperties.NumRows - 1))
            {
                size = _stretchGridItemSize;
            }

            return $"width: {size.Width}px; height: {size.Height}px;";
        }
        private int GetGridItemColumn(int itemNumber)
        {
            int currentColumn=0;
            if(_gridContainer!=null && _gridProperties != InvalidGridProperties){
                currentColumn = itemNumber % _gridProperties.NumColumns;
            }
            return currentColumn;
        }
    }
}
