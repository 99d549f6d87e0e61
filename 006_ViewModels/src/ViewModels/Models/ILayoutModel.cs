using System.Drawing;
using MudBlazor;

namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// A model to contain information related to the layout of the site
/// </summary>
public interface ILayoutModel
{
    /// <summary>
    /// Gets or sets the size of the viewport in pixels
    /// </summary>
    public Size ViewportSize { get; set; }

    /// <summary>
    /// Gets or sets the breakpoint of the viewport 
    /// </summary>
    public Breakpoint CurrentBreakpoint { get; set; }

    /// <summary>
    /// Gets or sets if the app is in full screen mode 
    /// </summary>
    public bool IsFullScreen { get; set; }

    /// <summary>
    /// Subscribe to this event to be notified when <see cref="ViewportSize"/> changes
    /// </summary>
    public event EventHandler ViewportSizeChanged;

    /// <summary>
    /// Subscribe to this event to be notified when <see cref="CurrentBreakpoint"/> changes
    /// </summary>
    public event EventHandler CurrentBreakpointChanged;

    /// <summary>
    /// Subscribe to this event to be notified when <see cref="IsFullScreen"/> changes
    /// </summary>
    public event EventHandler IsFullScreenChanged;
}
