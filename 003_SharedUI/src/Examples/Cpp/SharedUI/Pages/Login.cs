/*
 * Sign-in page that drives the auth view model's login and cancel commands and reflects its state.
 * On initialization it starts tracking, binds to the view model, subscribes to the white-labelling
 * initialized event and may start a login automatically. The logo path comes from white labelling,
 * either at first render when it is already initialized or later from the event; either path then
 * hides the loading image and asks for a re-render. Signed-in users are sent to "/", while others
 * see the logo, an error or status line, a login/cancel toggle button, the version and a
 * policy-gated environment switcher. Dispose removes the event subscription.
 */
using System;
using System.Threading.Tasks;


using EverCodo.ChangesMonitoring;

using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.WhiteLabelling;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.AppEnvironment;
using Selrodex.UnifiedClient.SharedUI.Layouts;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.VisualStudio.Threading;

using Markdig;
using AsyncAwaitBestPractices;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

/// <summary>
/// With AllowAnonymous present, unauthenticated users can reach the page, and the AuthorizeView in
/// BuildRenderTree decides what they see.
/// </summary>
[Authorize]
[AllowAnonymous]
[Layout(typeof(DefaultLayout))]
[Route("/login")]
public class Login : NowComponent, IDisposable
{
    [Inject] private IStateManager stateManager { get; set; }
    [Inject] private IJSRuntime jsRunTime { get; set; }
    /// <summary>
    /// Supplies the login and cancel commands, the state, the error text and the version used
    /// throughout rendering.
    /// </summary>
    [Inject] private IAuthViewModel authViewModel { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }

    /// <summary>
    /// Stays empty until white labelling is ready, and no logo is rendered while it is empty. Once
    /// set it is never replaced, because UpdateWhiteLabelledComponents only fills it when empty.
    /// </summary>
    private string _loginImagePath = string.Empty;

    /// <summary>
    /// Subscribes to the event before awaiting the login, so a white-labelling initialization that
    /// happens during that await still reaches this page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("pages", new[] { "login" });
        SetBindingContext(authViewModel);

        WhiteLabelling.WhiteLabelling.OnInitialized += OnWhiteLabellingInitialized;

        // Starts a login only on the first login and only when no error is pending. A previous
        // failure is therefore shown in the alert instead of being retried on every visit.
        if (authViewModel.FirstLogin && string.IsNullOrEmpty(authViewModel.Error))
        {
            await authViewModel.LoginCommand.ExecuteAsync(null);
        }
    }

    /// <summary>
    /// Because the class lists IDisposable again, interface calls map to this method rather than
    /// the base one. It must detach from the static event, or the static event would keep the page
    /// alive and keep calling it after disposal.
    /// </summary>
    public new void Dispose()
    {
        WhiteLabelling.WhiteLabelling.OnInitialized -= OnWhiteLabellingInitialized;

        base.Dispose();
    }

    /// <summary>
    /// Shared by the first-render path and the event handler. It copies the logo path at most once,
    /// hides the loading image and then requests a re-render so the logo appears.
    /// </summary>
    private async Task UpdateWhiteLabelledComponents()
    {
        if (string.IsNullOrEmpty(_loginImagePath))
        {
            _loginImagePath = WhiteLabelling.WhiteLabelling.LoadingImage;
        }

        await WhiteLabelling.WhiteLabelling.HideLoadingImageAsync();

        InvokeStateHasChanged();
    }

    /// <summary>
    /// Uses async void because the event requires a void-returning handler.
    /// </summary>
    private async void OnWhiteLabellingInitialized(object sender, EventArgs e)
    {
        await UpdateWhiteLabelledComponents();
    }

    /// <summary>
    /// Only the first render checks white labelling, and only when it is already initialized. If
    /// initialization finishes later, OnWhiteLabellingInitialized performs the same update.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && WhiteLabelling.WhiteLabelling.IsInitialized)
        {
            await UpdateWhiteLabelledComponents();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// The page title reads as the white-labelled app name, a dash, then the localized login word.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
{
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, WhiteLabelling.WhiteLabelling.AppName);
                __builder2.AddContent(3, " - ");
                __builder2.AddContent(4, Strings.Login);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n\r\n");
            // For an authorized user, rendering this fragment navigates to "/" and outputs
            // nothing, so a signed-in user never stays on this page.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(6);
            __builder.AddAttribute(7, "Authorized", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                navigationManager.NavigateTo("/");
            }
            ));
            __builder.AddAttribute(8, "NotAuthorized", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudStack>(9);
                __builder2.AddAttribute(10, "AlignItems", (global::MudBlazor.AlignItems?)global::MudBlazor.AlignItems.Center);
                __builder2.AddAttribute(11, "Class", "py-4");
                __builder2.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // The logo is omitted until _loginImagePath has been filled from white
                    // labelling.
                    if (!string.IsNullOrEmpty(_loginImagePath))
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudImage>(13);
                        __builder3.AddAttribute(14, "id", BuildId("logo"));
                        __builder3.AddAttribute(15, "Src", (string)(_loginImagePath));
                        __builder3.AddAttribute(16, "Width", (int?)200);
                        __builder3.AddAttribute(17, "Alt", "Onsight NOW logo");
                        __builder3.CloseComponent();
                    }
                    // A non-empty error replaces the status text, so only one of the alert or the
                    // status line is shown.
                    if (!string.IsNullOrEmpty(authViewModel.Error))
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudAlert>(18);
                        __builder3.AddAttribute(19, "Severity", global::MudBlazor.Severity.Error);
                        __builder3.AddAttribute(20, "Style", "width: 400px; text-align: center");
                        __builder3.AddAttribute(21, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(22, authViewModel.Error);
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    else
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudText>(23);
                        __builder3.AddAttribute(24, "id", BuildId("statusText"));
                        __builder3.AddAttribute(25, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(26, StatusText);
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    __builder3.OpenComponent<global::MudBlazor.MudButton>(27);
                    __builder3.AddAttribute(28, "id", BuildId("loginBtn"));
                    __builder3.AddAttribute(29, "Class", "py-2");
                    __builder3.AddAttribute(30, "Style", "background-color: #1976d2; color: white");
                    // The single button runs either cancel or login; RunLoginCommand picks which
                    // one.
                    __builder3.AddAttribute(31, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, async () => {await RunLoginCommand();}));
                    // The button is disabled only when neither command can run. For example,
                    // during a login the login command may be unavailable but cancel is available,
                    // so the button stays enabled and acts as cancel.
                    __builder3.AddAttribute(32, "Disabled", !authViewModel.LoginCommand.CanExecute(null) && !authViewModel.CancelLoginCommand.CanExecute(null));
                    __builder3.AddAttribute(33, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Uses the same test as RunLoginCommand, so the label always matches the
                        // action a click performs. The label is a spinner with Cancel while cancel
                        // is possible, and Return to sign-in otherwise.
                        if (authViewModel.CancelLoginCommand.CanExecute(null))
                        {
                            __builder4.OpenComponent<global::MudBlazor.MudProgressCircular>(34);
                            __builder4.AddAttribute(35, "Class", "ms-n1");
                            __builder4.AddAttribute(36, "Size", global::MudBlazor.Size.Small);
                            __builder4.AddAttribute(37, "Indeterminate", true);
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(38, "\r\n                    ");
                            __builder4.OpenComponent<global::MudBlazor.MudText>(39);
                            __builder4.AddAttribute(40, "Class", "ms-2");
                            __builder4.AddAttribute(41, "Style", "text-transform:uppercase");
                            __builder4.AddAttribute(42, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.AddContent(43, Strings.Cancel);
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            __builder4.OpenComponent<global::MudBlazor.MudText>(44);
                            __builder4.AddAttribute(45, "Style", "text-transform:uppercase");
                            __builder4.AddAttribute(46, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.AddContent(47, Strings.ReturnToSignin);
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(48, "\r\n            ");
                    __builder3.OpenComponent<global::MudBlazor.MudText>(49);
                    __builder3.AddAttribute(50, "Class", "mt-4");
                    __builder3.AddAttribute(51, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(52, Strings.Version);
                        __builder4.AddContent(53, ": ");
                        __builder4.AddContent(54, authViewModel.Version);
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(55, "\r\n\r\n        ");
                // Shown only to users who satisfy the AppEnvironmentSwitching policy. With
                // PromptForConfirmation set to false, the switcher acts without asking first.
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(56);
                __builder2.AddAttribute(57, "Policy", "AppEnvironmentSwitching");
                __builder2.AddAttribute(58, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((AppEnvironmentSwitching) => (__builder3) => {
                    __builder3.OpenComponent<global::Selrodex.UnifiedClient.SharedUI.Components.AppEnvironment.AppEnvironmentSwitcher>(59);
                    __builder3.AddAttribute(60, "PromptForConfirmation", false);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            )
            );
            __builder.CloseComponent();
}
    }

    /// <summary>
    /// Cancel takes priority whenever it can execute. Cancel runs synchronously, while login is
    /// awaited so the click handler completes only after the login attempt.
    /// </summary>
    private async Task RunLoginCommand()
    {
        if (authViewModel.CancelLoginCommand.CanExecute(null))
        {
            authViewModel.CancelLoginCommand.Execute(null);
        }
        else
        {
            await authViewModel.LoginCommand.ExecuteAsync(null);
        }
    }

    /// <summary>
    /// Maps LoggingIn and LoggingOut to their messages, and any other state falls through to the
    /// logged-out message.
    /// </summary>
    private string StatusText
    {
        get
        {
            return authViewModel.State switch
            {
                AuthServiceStateDM.LoggingIn => Strings.LoggingIn,
                AuthServiceStateDM.LoggingOut => Strings.LoggingOut,
                _ => Strings.YouAreLoggedOut,
            };
        }
    }
}
