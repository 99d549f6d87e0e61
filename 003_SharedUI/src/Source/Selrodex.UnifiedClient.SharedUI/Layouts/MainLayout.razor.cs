/*
 * Root Blazor layout whose render tree is built by hand rather than from markup. It always emits
 * the MudBlazor breakpoint, theme, popover, dialog and snackbar providers. While the layout view
 * model is busy it shows only a loader. Otherwise it wraps everything in cascading authentication
 * state and switches between the login or unauthorized view and the signed-in shell (app bar,
 * navigation drawer, page body, call and notification helpers). Initialization reads the viewport
 * breakpoint and the white-labelled theme, then subscribes to view-model property callbacks and a
 * drawer event. Dispose undoes those subscriptions. Each handler updates private fields such as
 * dark mode, padding classes or drawer state and then asks for a re-render.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.SharedUI.Base;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration;
using Selrodex.UnifiedClient.SharedUI.Components.Auth;
using Selrodex.UnifiedClient.SharedUI.Components.AvatarMenu;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Connecting;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Meetings;
using Selrodex.UnifiedClient.SharedUI.Components.Call.ParticipantControl;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.SharedUI.Components.CallRecording;
using Selrodex.UnifiedClient.SharedUI.Components.Image;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording;
using Selrodex.UnifiedClient.SharedUI.Components.PushNotification;
using Selrodex.UnifiedClient.SharedUI.Pages;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.ViewModels;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Layouts
{
    /// <summary>
    /// Layout component that also implements IDisposable, so the renderer calls Dispose when the
    /// layout is torn down and the subscriptions made in OnInitializedAsync are released.
    /// </summary>
    public class MainLayout : TrackableLayoutComponent, IDisposable
    {
        #region IoC Services

        [Inject] private IActivityMonitor activityMonitor { get; set; } = default!;

        [Inject] private IDrawerManager drawerManager { get; set; } = default!;

        [Inject] private IBrowserViewportService browserViewportService { get; set; } = default!;

        [Inject] private global::Microsoft.AspNetCore.Components.NavigationManager _navManager { get; set; } = default!;

        [Inject] private ILayoutViewModel viewModel { get; set; } = default!;

        [Inject] private IJSRuntime jsRunTime { get; set; } = default!;

        [Inject] private IConfiguration configuration { get; set; } = default!;

        #endregion

        #region Private Fields

        private MudThemeProvider? _mudThemeProvider;
        private bool _isDarkMode;
        /// <summary>
        /// Horizontal padding class for the app bar. It starts with the desktop value, and
        /// BreakpointChanged switches it to "px-0" on mobile breakpoints.
        /// </summary>
        private string _appBarClass = "px-4";
        /// <summary>
        /// Inline style for the main content area. HandleIsFullScreenChanged sets it to remove top
        /// padding in mobile full-screen mode; otherwise it is empty.
        /// </summary>
        private string _mainContentStyle = "";
        private MudTheme _appTheme = new();
        /// <summary>
        /// Captured only when the desktop mini drawer is rendered, so it stays null until then, and
        /// ToggleNavDrawerOpen checks for null before using it.
        /// </summary>
        private AvatarMenu? _avatarMenu;
        /// <summary>
        /// Single source of truth for whether the navigation drawer is open. The app bar, the
        /// drawer's OpenChanged callback, NavMenu and the breakpoint handler all write to it.
        /// </summary>
        private bool _navDrawerOpen = false;

        #endregion

        #region Base Class Overrides

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers identify each source position for Blazor's diffing. They must stay
            // fixed for a given call site; gaps between them are allowed.
            builder.OpenComponent<MudBreakpointProvider>(0);
            builder.AddComponentParameter(1, "OnBreakpointChanged", EventCallback.Factory.Create<Breakpoint>(this, BreakpointChanged));
            builder.CloseComponent();

            builder.OpenComponent<MudThemeProvider>(3);
            builder.AddComponentParameter(4, "Theme", _appTheme);
            builder.AddComponentParameter(5, "IsDarkMode", _isDarkMode);
            // Two-way binding: when the theme provider reports a dark-mode change, the field is
            // updated, and the next render passes the new value back.
            builder.AddComponentParameter(6, "IsDarkModeChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _isDarkMode = value));
            // Keeps a reference to the rendered theme provider so that system-preference queries
            // can be made. The reference is only set after a render has happened.
            builder.AddComponentReferenceCapture(7, component => _mudThemeProvider = (MudThemeProvider)component);
            builder.CloseComponent();

            builder.OpenComponent<MudPopoverProvider>(9);
            builder.CloseComponent();

            builder.OpenComponent<MudDialogProvider>(11);
            builder.CloseComponent();

            builder.OpenComponent<MudSnackbarProvider>(13);
            builder.CloseComponent();

            // While the view model is busy, only the providers and a loader are rendered. The
            // early return skips the whole authentication subtree.
            if (viewModel.IsBusy)
            {
                builder.OpenComponent<MudLayout>(14);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(loader =>
                {
                    loader.OpenComponent<IndeterminateLoader>(16);
                    loader.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<CascadingAuthenticationState>(17);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)RenderAuthenticationContent);
            builder.CloseComponent();
        }

        /// <inheritdoc/>
        protected override async Task OnInitializedAsync()
        {
            // Runs before the property callbacks are registered below, so setting the initial
            // breakpoint here does not trigger HandleIsFullScreenChanged.
            viewModel.CurrentBreakpoint = await browserViewportService.GetCurrentBreakpointAsync();
            InitializeTracking("shared", "mainLayout");
            await WhiteLabelling.WhiteLabelling.InitializeAsync(configuration, jsRunTime);
            // Must follow InitializeAsync, because the theme is read from the white-labelling
            // state that the call populates.
            _appTheme = WhiteLabelling.WhiteLabelling.Theme;


            // ({Justification for INotifyPropertyChangedEx}) 
            // We use two types of INotifyPropertyChanged interface here.
            // Problem: How do we awknowledge Layout level UI element changes across our .razor components?  
            // Soultion: This new "Registery" type of approach for INotifyPropertyChanged
            //           Gives us the added benefit of registering, and un-registering our event handlyers
            viewModel.RegisterPropertyChangedCallback(nameof(viewModel.IsLoggedIn), HandleIsLoggedInChanged);
            viewModel.RegisterPropertyChangedCallback(nameof(viewModel.IsFullScreen), HandleIsFullScreenChanged);
            viewModel.RegisterPropertyChangedCallback(nameof(viewModel.AppTheme), HandleAppThemeChanged);
            viewModel.RegisterPropertyChangedCallback(nameof(viewModel.CurrentBreakpoint), HandleIsFullScreenChanged);

            // If no render has captured the provider yet, watching the OS colour scheme is
            // skipped, and HandleAppThemeChanged on the next line leaves _isDarkMode unchanged.
            if (_mudThemeProvider != null)
            {
                await _mudThemeProvider.WatchSystemPreference(OnSystemPreferenceChanged);
            }
            // Applies the current AppTheme once at startup, because no property-changed callback
            // fires for the initial value.
            HandleAppThemeChanged();

            // ({Justification for INotifyPropertyChanged}) 
            // Problem: How do we make sure that there's an event listener available
            //          to accept changes happening in the DrawerManager class?
            // Soultion: Nothing really special here other than a small change to how c# events work
            //           Having this event registered here allows us to do some magic with our nav bar drawer housing buttons
            //           so that we could style them later on.
            this.drawerManager.OnPersistentDrawerOpenChanged += OnPersistentDrawerOpenChanged;

           await base.OnInitializedAsync();
        }

        /// <summary>
        /// Removes the same four callbacks and the drawer handler that OnInitializedAsync added, so
        /// the view model and drawer manager stop calling into this instance after disposal.
        /// </summary>
        public void Dispose()
        {
            viewModel.RemovePropertyChangedCallback(nameof(viewModel.IsLoggedIn), HandleIsLoggedInChanged);
            viewModel.RemovePropertyChangedCallback(nameof(viewModel.IsFullScreen), HandleIsFullScreenChanged);
            viewModel.RemovePropertyChangedCallback(nameof(viewModel.AppTheme), HandleAppThemeChanged);
            viewModel.RemovePropertyChangedCallback(nameof(viewModel.CurrentBreakpoint), HandleIsFullScreenChanged);
            this.drawerManager.OnPersistentDrawerOpenChanged -= OnPersistentDrawerOpenChanged;
        }

        private async Task RefreshAfterDelayAsync() 
        {
            await Task.Delay(250);
            StateHasChanged();
        }

        private Task OnSystemPreferenceChanged(bool newValue)
        {
            // OS light/dark changes only matter when the user chose the System theme. Explicit
            // Light or Dark choices ignore them.
            if (viewModel.AppTheme == AppThemeDM.System)
            {
                _isDarkMode = newValue;
                StateHasChanged();
            }
            return Task.CompletedTask;
        }

        private void BreakpointChanged(Breakpoint newBreakpoint)
        {
            viewModel.CurrentBreakpoint = newBreakpoint; // This updates the current breakpoint in the view model and ensures that the IsMobile property is updated. 

            // IsMobile reflects the breakpoint just assigned. On mobile the drawer is forced
            // closed and the app bar loses its side padding; widening the viewport restores the
            // padding but leaves the drawer state unchanged.
            if (viewModel.IsMobile)
            {
                UpdateNavMenuDrawerOpen(false);
                _appBarClass = "px-0";
            }
            else
            {
                _appBarClass = "px-4";
            }
            // Copies the device flag onto the activity monitor on every breakpoint change, not
            // only when the flag differs.
            activityMonitor.IsMobileDevice = viewModel.IsMobileDevice;

            InvokeAsync(StateHasChanged);
        }

        private bool wasLoggedIn = false;

        /// <summary>
        /// wasLoggedIn remembers the previous login state, so navigation happens only on a
        /// true-to-false transition. Example: starting logged out (false) does nothing; logging in
        /// sets the flag; logging out navigates to "/" once; a repeated false notification then
        /// does nothing.
        /// </summary>
        private void HandleIsLoggedInChanged()
        {
            if (viewModel.IsLoggedIn)
            {
                wasLoggedIn = true;
            }
            else if (wasLoggedIn) // user just logged out
            {
                wasLoggedIn = false;
                // Client-side navigation with forceLoad false and replace false, so the root route
                // is rendered without a page reload and the logout page stays in history.
                _navManager.NavigateTo("/", forceLoad: false, replace: false);
            }

            InvokeAsync(StateHasChanged);
        }

        private void HandleIsFullScreenChanged()
        {
            // Top padding is removed only in mobile full-screen mode, which is also when
            // RenderAuthorizedLayout omits the app bar.
            _mainContentStyle = viewModel.IsMobileFullScreen ? "padding-top: 0px;" : "";
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Maps the view-model theme to dark mode: Dark gives true, System asks the theme provider
        /// for the OS preference, and any other value gives false. Nothing happens while the
        /// provider reference is still null.
        /// </summary>
        private async void HandleAppThemeChanged()
        {
            if (_mudThemeProvider != null)
            {
                _isDarkMode = viewModel.AppTheme switch
                {
                    AppThemeDM.Dark => true,
                    AppThemeDM.System => await _mudThemeProvider.GetSystemPreference(),
                    _ => false
                };
                StateHasChanged();
            }
        }

        /// <summary>
        /// Wired to the app bar's bool callback, but the value it passes is ignored: the field is
        /// simply flipped. The avatar menu is made mini whenever the drawer ends up closed, so both
        /// stay in step on desktop.
        /// </summary>
        private void ToggleNavDrawerOpen()
        {
            _navDrawerOpen = !_navDrawerOpen;

            if (_avatarMenu != null)
            {
                _avatarMenu.UpdateMini(!_navDrawerOpen);
            }
        }

        /// <summary>
        /// Sets the drawer state directly. NavMenu calls it on mobile to close the temporary
        /// drawer, and BreakpointChanged calls it on mobile breakpoints.
        /// </summary>
        private void UpdateNavMenuDrawerOpen(bool open)
        {
            _navDrawerOpen = open;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// The handler returns immediately. The re-render is queued on the renderer's dispatcher
        /// and runs 250 ms later, and any exception from the queued work is handled by
        /// SafeFireAndForget rather than surfacing here.
        /// </summary>
        private void OnPersistentDrawerOpenChanged(object? sender, PersistentDrawerEventArgs drawerEventArgs)
        {
            InvokeAsync(async ()=>
            {
                await Task.Delay(250);
                this.StateHasChanged();
            }).SafeFireAndForget();
           
        }

        private void RenderAuthenticationContent(RenderTreeBuilder builder)
        {
            // Both fragments ignore the AuthenticationState argument and simply return the render
            // method, so the choice depends only on which branch AuthorizeView selects.
            builder.OpenComponent<AuthorizeView>(19);
            builder.AddAttribute(20, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderNotAuthorized));
            builder.AddAttribute(32, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
            builder.CloseComponent();

            // The components from here down are rendered outside the AuthorizeView, so they exist
            // for signed-in and signed-out users alike.
            builder.OpenComponent<KnowledgeCollectionToastManager>(119);
            builder.CloseComponent();

            builder.OpenComponent<CallTranscriptionSnackbar>(121);
            builder.CloseComponent();

            builder.OpenComponent<CallRecordingSnackbar>(123);
            builder.CloseComponent();

            builder.OpenComponent<TeamsRecordingSnackbar>(125);
            builder.CloseComponent();

            builder.OpenComponent<LocalCallRecordingSnackBar>(127);
            builder.CloseComponent();

            builder.OpenComponent<AppConfigurationNotificationsPanel>(129);
            builder.CloseComponent();

            builder.OpenComponent<ImagePreview>(131);
            builder.CloseComponent();

            builder.OpenComponent<EndOfCallDialog>(133);
            builder.CloseComponent();

            builder.OpenComponent<ReportGenerationProgress>(135);
            builder.CloseComponent();

            builder.OpenComponent<PushNotificationActionHandler>(137);
            builder.CloseComponent();

            builder.OpenComponent<CustomMessageOverlay>(139);
            builder.CloseComponent();

            builder.OpenComponent<MutedByOthersSnackbar>(141);
            builder.CloseComponent();
        }

        private void RenderNotAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudLayout>(21);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(layout =>
            {
                // An unauthorized user who is still logged in by the view model's account sees the
                // Unauthorized page. Someone not logged in gets the Login form, centred in a
                // full-viewport-height container.
                if (!viewModel.IsLoggedIn)
                {
                    layout.OpenComponent<MudMainContent>(23);
                    layout.AddComponentParameter(24, "Class", "d-flex flex-row align-center pt-0");
                    layout.AddComponentParameter(25, "Style", "height: 100vh");
                    layout.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudContainer>(27);
                        content.AddComponentParameter(28, "MaxWidth", MaxWidth.Large);
                        content.AddAttribute(29, "ChildContent", (RenderFragment)(container =>
                        {
                            container.OpenComponent<Login>(30);
                            container.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    layout.CloseComponent();
                }
                else
                {
                    layout.OpenComponent<Unauthorized>(31);
                    layout.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void RenderAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudLayout>(33);
            builder.AddAttribute(34, "ChildContent", (RenderFragment)RenderAuthorizedLayout);
            builder.CloseComponent();
        }

        private void RenderAuthorizedLayout(RenderTreeBuilder builder)
        {
            // In mobile full-screen mode the app bar is left out entirely, which pairs with the
            // zero top padding from HandleIsFullScreenChanged.
            if (!viewModel.IsMobileFullScreen)
            {
                builder.OpenComponent<MudAppBar>(35);
                builder.AddComponentParameter(36, "id", BuildId("appBar"));
                builder.AddComponentParameter(37, "Elevation", 0);
                builder.AddComponentParameter(38, "Gutters", false);
                builder.AddComponentParameter(39, "Class", _appBarClass);
                builder.AddComponentParameter(40, "ToolBarClass", "flex-nowrap");
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(appBar =>
                {
                    appBar.OpenComponent<AppBar>(42);
                    // The app bar receives the current drawer state for display and reports
                    // toggles back through ToggleNavDrawerOpen.
                    appBar.AddComponentParameter(43, "NavDrawerOpen", _navDrawerOpen);
                    appBar.AddComponentParameter(44, "OnNavDrawerOpenChanged", EventCallback.Factory.Create<bool>(this, ToggleNavDrawerOpen));
                    appBar.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<AllDrawers>(45);
            builder.CloseComponent();

            // The navigation drawer is rendered only for users in the USER role; other authorized
            // users get the shell without it.
            builder.OpenComponent<AuthorizeView>(47);
            builder.AddComponentParameter(48, "Roles", "USER");
            builder.AddAttribute(49, "Authorized", (RenderFragment<AuthenticationState>)(navMenuSide => RenderNavDrawer));
            builder.CloseComponent();

            builder.OpenComponent<MudMainContent>(84);
            builder.AddComponentParameter(85, "Style", _mainContentStyle);
            builder.AddComponentParameter(86, "Class", "push-content");
            builder.AddAttribute(87, "ChildContent", (RenderFragment)(content =>
            {
                // Cascades this layout instance to every page in Body. IsFixed tells Blazor the
                // value never changes, so descendants are not tracked for updates to it.
                content.OpenComponent<CascadingValue<MainLayout>>(88);
                content.AddComponentParameter(89, "Value", this);
                content.AddComponentParameter(90, "IsFixed", true);
                content.AddAttribute(91, "ChildContent", (RenderFragment)(body => body.AddContent(92, Body)));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            // Call-related helpers and overlays are rendered once per authorized shell, so they
            // persist across page navigation inside Body.
            builder.OpenComponent<ActiveBackgroundCall>(94);
            builder.CloseComponent();

            builder.OpenComponent<ConnectingOverlay>(96);
            builder.CloseComponent();

            builder.OpenComponent<AudioManager>(98);
            builder.CloseComponent();

            builder.OpenComponent<RedirectToAuthenticator>(100);
            builder.CloseComponent();

            builder.OpenComponent<JoinMeetingHelper>(102);
            builder.CloseComponent();

            builder.OpenComponent<LocalRecordingRequestHelper>(104);
            builder.CloseComponent();

            builder.OpenComponent<MicrophoneControlRequestHelper>(106);
            builder.CloseComponent();

            builder.OpenComponent<CameraControlRequestHelper>(108);
            builder.CloseComponent();

            builder.OpenComponent<FlashlightControlRequestHelper>(110);
            builder.CloseComponent();

            // The push-notification prompt appears only when the current user satisfies the
            // WebPushNotifications policy.
            builder.OpenComponent<AuthorizeView>(112);
            builder.AddComponentParameter(113, "Policy", "WebPushNotifications");
            builder.AddAttribute(114, "Authorized", (RenderFragment<AuthenticationState>)(pushNotificationPrompt => prompt =>
            {
                prompt.OpenComponent<PushNotificationPrompt>(115);
                prompt.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<ConsentRequiredPrompt>(117);
            builder.CloseComponent();
        }

        private void RenderNavDrawer(RenderTreeBuilder builder)
        {
            // Mobile breakpoints get a temporary overlay drawer, and the early return skips the
            // desktop mini drawer below. The open state is also cascaded under the name
            // NavMenuDrawerOpen to descendants that ask for it by that name.
            if (viewModel.IsMobile)
            {
                builder.OpenComponent<CascadingValue<bool>>(50);
                builder.AddComponentParameter(51, "Name", "NavMenuDrawerOpen");
                builder.AddComponentParameter(52, "Value", _navDrawerOpen);
                builder.AddAttribute(53, "ChildContent", (RenderFragment)(cascade =>
                {
                    cascade.OpenComponent<MudDrawer>(54);
                    cascade.AddComponentParameter(55, "ClipMode", DrawerClipMode.Always);
                    cascade.AddComponentParameter(56, "Variant", DrawerVariant.Temporary);
                    cascade.AddComponentParameter(57, "Open", _navDrawerOpen);
                    cascade.AddComponentParameter(58, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _navDrawerOpen = value));
                    cascade.AddAttribute(59, "ChildContent", (RenderFragment)(drawer =>
                    {
                        drawer.OpenComponent<NavMenu>(60);
                        // Lets NavMenu close the drawer, for example after a link is chosen, by
                        // writing the open state back through UpdateNavMenuDrawerOpen.
                        drawer.AddComponentParameter(61, "NavMenuDrawerOpenChanged", EventCallback.Factory.Create<bool>(this, UpdateNavMenuDrawerOpen));
                        drawer.CloseComponent();

                        drawer.OpenComponent<MudSpacer>(63);
                        drawer.CloseComponent();

                        drawer.OpenComponent<AvatarMenu>(65);
                        // The mobile drawer always shows the full avatar menu, and its reference
                        // is not captured, so ToggleNavDrawerOpen cannot resize it.
                        drawer.AddComponentParameter(66, "Mini", false);
                        drawer.CloseComponent();
                    }));
                    cascade.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudDrawer>(67);
            builder.AddComponentParameter(68, "ClipMode", DrawerClipMode.Always);
            // On desktop the drawer uses the mini variant, so when it is closed it still shows a
            // narrow icon strip rather than disappearing.
            builder.AddComponentParameter(69, "Variant", DrawerVariant.Mini);
            builder.AddComponentParameter(70, "Fixed", true);
            builder.AddComponentParameter(71, "Class", "overflow-hidden");
            builder.AddComponentParameter(72, "Open", _navDrawerOpen);
            builder.AddComponentParameter(73, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _navDrawerOpen = value));
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<NavMenu>(75);
                // Tooltips are enabled only while the drawer is collapsed, when the menu items
                // show no text labels.
                drawer.AddComponentParameter(76, "TooltipEnabled", !_navDrawerOpen);
                drawer.CloseComponent();

                drawer.OpenComponent<MudSpacer>(78);
                drawer.CloseComponent();

                drawer.OpenComponent<AvatarMenu>(80);
                drawer.AddComponentParameter(81, "Mini", true);
                // This captured reference is what ToggleNavDrawerOpen uses to keep the avatar
                // menu's mini state matching the drawer.
                drawer.AddComponentReferenceCapture(82, component => _avatarMenu = (AvatarMenu)component);
                drawer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion
    }
}
