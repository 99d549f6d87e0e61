/*
 * Code-behind for a metadata panel that takes a layout flag, collection and item ids, and a click
 * callback from its parent. It keeps a local expanded flag that drives the toggle icon markup. On
 * initialization it registers tracking names and starts breakpoint-change processing through the
 * base component.
 */
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ManagedMetadata;

public partial class ManagedMetadata : NowComponent, IDisposable
{
    [Parameter]
    public bool IsVertical { get; set; } = false;
    
    [Parameter]
    [EditorRequired]
    public string CollectionId { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public string ItemId { get; set; } = string.Empty;

    [Parameter]
    public EventCallback OnCollectionButtonClicked { get; set; }

    /// <summary>
    /// Starts expanded, so the first render shows the expanded-state icon.
    /// </summary>
    private bool _expansionPanelExpanded = true;

    /// <summary>
    /// Recomputed from the flag on every read, so flipping the flag and re-rendering swaps between
    /// the two SVG path markups with no extra state.
    /// </summary>
    private string _expansionPanelToggleIcon =>
      _expansionPanelExpanded ?
        @"<path d=""M0 0h24v24H0V0z"" fill=""none""/><path d=""M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z""/>" :
        @"<path d=""M0 0h24v24H0V0z"" fill=""none""/><path d=""M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6 1.41 1.41z""/>";

    protected override void OnInitialized()
    {
        InitializeTracking("image", "viewerDialog", "metadata");
        StartProcessingBreakpointChanges();
    }

    private void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Inverts the flag; the icon follows on the next render.
    /// </summary>
    private void ToggleExpansionPanel()
    {
        if (_expansionPanelExpanded)
            _expansionPanelExpanded = false;
        else
            _expansionPanelExpanded = true;
    }
}
