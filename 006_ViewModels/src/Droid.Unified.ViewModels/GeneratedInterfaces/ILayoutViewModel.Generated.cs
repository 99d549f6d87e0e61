/*
 * Declares layout-level state for a view: call and login flags, an unread count, the viewport size
 * and its string forms, the MudBlazor breakpoint, mobile and full-screen flags, the toolbar mode
 * and the app theme.
 */
using Microsoft.AspNetCore.Components.Routing;
using System.ComponentModel;
using MudBlazor;
using System.Drawing;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels.Models.ToolBar;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface ILayoutViewModel : IViewModelBase, INotifyPropertyChanged
{
  bool IsCallActive { get; }
  bool IsLoggedIn { get; }
  int TotalNewMessageCount { get; }
  Size ViewportSize { get; set; }
  string ViewportWidthStr { get; }
  string ViewportHeightStr { get; }
  Breakpoint CurrentBreakpoint { get; set; }
  bool IsMobile { get; }
  bool IsMobileDevice { get; }
  bool IsFullScreen { get; set; }
  bool IsMobileFullScreen { get; }
  ToolBarMode BarMode { get; }
  /// <summary>
  /// Takes the current URI and the base URI as plain strings; BarMode itself has no setter on this
  /// interface.
  /// </summary>
  void ConfigureBarMode(string uri, string baseUri);
  AppThemeDM AppTheme { get; }
}
