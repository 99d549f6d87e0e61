/*
 * Holds the viewport size, MudBlazor breakpoint and full-screen state, starting at 0x0, Md and
 * false. Each setter raises its matching event only when the value changes.
 */
using System;
using System.Drawing;
using MudBlazor;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class LayoutModel : ILayoutModel
{
    public event EventHandler? ViewportSizeChanged;
    public event EventHandler? CurrentBreakpointChanged;
    public event EventHandler? IsFullScreenChanged;

    private Size _viewportSize = new Size(0, 0);
    public Size ViewportSize
    {
        get => _viewportSize;
        set
        {
            // Assigning the same size again raises no event, so 800x600 set twice notifies once.
            if (value != _viewportSize)
            {
                _viewportSize = value;
                // The field is updated first, so handlers read the new size.
                ViewportSizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private Breakpoint _currentBreakpoint = Breakpoint.Md;
    public Breakpoint CurrentBreakpoint
    {
        get => _currentBreakpoint;
        set
        {
            if (value != _currentBreakpoint)
            {
                _currentBreakpoint = value;
                CurrentBreakpointChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private bool _isFullScreen = false;
    public bool IsFullScreen
    {
        get => _isFullScreen;
        set
        {
            if (value != _isFullScreen)
            {
                _isFullScreen = value;
                IsFullScreenChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
