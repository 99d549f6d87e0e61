/*
 * Exposes layout state to views by reading and writing a shared layout model, and mirrors the
 * call, login and unread-message state of three services through one-way bindings set up in the
 * constructor. Layout model events are turned into property change notifications here, so the view
 * re-reads breakpoint, viewport size and full-screen state when they change. User settings are
 * mapped into a display model to pick the app theme, once at construction and again on every
 * settings change. Navigation code calls ConfigureBarMode with the current and base URIs to choose
 * which toolbar to show.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.ToolBar;
using MudBlazor;
using System.Drawing;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class LayoutViewModel : ViewModelBase, ILayoutViewModel
    {
        [ObservableProperty]
        private bool isCallActive;
        [ObservableProperty]
        private bool isLoggedIn;
        [ObservableProperty]
        private int _totalNewMessageCount;
        [ObservableProperty]
        private ToolBarMode barMode = ToolBarMode.Call;

        [ObservableProperty]
        private AppThemeDM _appTheme = AppThemeDM.System;

        private readonly ICallService _callService;
        private readonly IAuthService _authService;
        private readonly IChatService _chatService;
        private readonly ILayoutModel _layoutModel;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IOSInfoService _osInfoService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Stored in the layout model, so every holder of that model sees the same size, and
        /// changes come back through ViewportSizeChanged.
        /// </summary>
        public Size ViewportSize
        {
            get => _layoutModel.ViewportSize;
            set => _layoutModel.ViewportSize = value;
        }

        /// <summary>
        /// A width of 0 or less means no size is known yet, so the CSS falls back to the full
        /// dynamic viewport width; a width of 390 gives "390px".
        /// </summary>
        public string ViewportWidthStr => ViewportSize.Width > 0 ? $"{ViewportSize.Width}px" : "100dvw";

        public string ViewportHeightStr => ViewportSize.Height > 0 ? $"{ViewportSize.Height}px" : "100dvh";

        public Breakpoint CurrentBreakpoint
        {
            get => _layoutModel.CurrentBreakpoint;
            set => _layoutModel.CurrentBreakpoint = value;
        }

        public bool IsFullScreen
        {
            get => _layoutModel.IsFullScreen;
            set => _layoutModel.IsFullScreen = value;
        }

        /// <summary>
        /// Counts as mobile at any breakpoint ordered at or below Sm in the MudBlazor enum.
        /// </summary>
        public bool IsMobile => CurrentBreakpoint <= Breakpoint.Sm;

        public bool IsMobileFullScreen => IsMobile && IsFullScreen;

        /// <summary>
        /// Also true on iOS or Android at any breakpoint, so a tablet on a wide layout still counts
        /// as a mobile device.
        /// </summary>
        public bool IsMobileDevice => IsMobile || _osInfoService.IsIOS || _osInfoService.IsAndroid;

        public LayoutViewModel(
            ICallService callService,
            IAuthService authService,
            IChatService chatService,
            ILayoutModel layoutModel,
            IUserSettingsService userSettingsService,
            IOSInfoService osInfoService,
            IMapper mapper)
        {
            _callService = callService;
            _authService = authService;
            _chatService = chatService;
            _layoutModel = layoutModel;
            _userSettingsService = userSettingsService;
            _osInfoService = osInfoService;
            _mapper = mapper;

            // Bound one way, so these values follow the services and setting them here does not
            // write back.
            this.Bind(vm => vm.IsCallActive, _callService, s => s.IsCallActive, BindingMode.OneWay);
            this.Bind(vm => vm.IsLoggedIn, _authService, s => s.IsLoggedIn, BindingMode.OneWay);
            this.Bind(vm => vm.TotalNewMessageCount, _chatService, s => s.TotalNewMessageCount, BindingMode.OneWay);

            // The handlers only forward the event as a change of the matching view-model property.
            _layoutModel.CurrentBreakpointChanged += HandleCurrentBreakpointChanged;
            _layoutModel.ViewportSizeChanged += HandleViewportSizeChanged;
            _layoutModel.IsFullScreenChanged += HandleFullScreenChanged;

            _userSettingsService.RegisterPropertyChangedCallback(vm => vm.UserSettings, HandleUserSettingsChanged);
            // Run once now so AppTheme reflects the stored settings before any change callback
            // fires.
            HandleUserSettingsChanged();
        }

        private void HandleCurrentBreakpointChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CurrentBreakpoint));
        }

        private void HandleViewportSizeChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ViewportSize));
        }

        private void HandleFullScreenChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsFullScreen));
        }

        private void HandleUserSettingsChanged()
        {
            var userSettings = _mapper.Map<UserSettingsDM>(_userSettingsService.UserSettings);
            // If mapping yields null, AppTheme keeps its prior value, which starts as System.
            if (userSettings != null)
            {
                AppTheme = userSettings.AppTheme;
            }
        }

        public void ConfigureBarMode(string uri, string baseUri)
        {
            // Checked in order, so a URI matching "/call" gives Call even if it would also match a
            // camera page; any page other than call, camera or capture hides the bar.
            if (uri.IsOnBasePage("/call", baseUri))
            {
                BarMode = ToolBarMode.Call;
            }
            else if (uri.IsOnBasePage("/camera", baseUri) ||
                uri.IsOnBasePage("/capture", baseUri))
            {
                BarMode = ToolBarMode.Camera;
            }
            else
            {
                BarMode = ToolBarMode.Hidden;
            }
        }
    }
}
