/*
 * Signs users in and out through an auth provider and turns the resulting claims principal into a
 * User model that the rest of the app observes. LoginAsync and LogoutAsync move State between
 * Idle, LoggingIn and LoggingOut and share one cancellation source, which Cancel replaces. Every
 * principal lookup, whether from login, silent login or the periodic poll, passes through
 * UpdateUser. UpdateUser maps the claims, persists User and IsLoggedIn through the state manager,
 * and broadcasts login, logout and identity messages. While a user is logged in, the claims are
 * polled every 15 seconds, and repeated failures remove the user.
 */
using System.Security.Claims;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using IdentityModel;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;
using Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Models.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Identity = Selrodex.UnifiedClient.Services.Models.Identity.Identity;

namespace Selrodex.UnifiedClient.Services;

public partial class AuthService : ServiceBase<AuthNotificationCode>, IRecipient<CallMessage>, IAuthService
{
    private const string Context = "auth";
    /// <summary>
    /// At 15000 ms per tick, the more-than-5-failures rule in PollUserInfoAsync removes the user
    /// after six failed polls in a row, so at least 90 seconds.
    /// </summary>
    private const int UserInfoPollPeriodMs = 15000;

    /// <summary>
    /// Completed by the white labelling initialized event; LoginAsync awaits it so login never
    /// starts before that event has fired.
    /// </summary>
    private readonly TaskCompletionSource<bool> whiteLabellingInitTCS = new();

    private readonly IAuthProvider authProvider;
    private readonly IStateManager stateManagerService;
    private readonly IAppService appService;
    private readonly IExternalLoginProvider externalLoginProvider;
    private readonly IImageService imageService;
    private readonly IAppConfigurationService appConfigurationService;
    private readonly ILogger logger;

    /// <summary>
    /// Shared by LoginAsync and LogoutAsync, and each captures its token at start; Cancel cancels
    /// this source and swaps in a new one.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new();
    private CancellationTokenSource? pollUserInfoCts;

    /// <summary>
    /// The external login last announced as authorized or refreshed; UpdateUser compares against it
    /// to decide whether a changed principal needs RefreshIdentity.
    /// </summary>
    private ExternalLogin? authorizedExternalLogin;

    /// <summary>
    /// Counts consecutive failed polls and goes back to zero on any successful poll.
    /// </summary>
    private int retryCount;

    public event Func<Task>? OnLogout;

    public event Func<Task>? OnLogoutCancelled;

    [ObservableProperty]
    private AuthServiceState state;

    [ObservableProperty]
    private User? user;

    [ObservableProperty]
    private string? accessToken;

    [ObservableProperty]
    private ClaimsPrincipal? claimsUser;

    [ObservableProperty]
    private bool firstLogin = true;

    [ObservableProperty]
    private bool isLoggedIn;

    [ObservableProperty]
    private string acsUserId = string.Empty;

    [ObservableProperty]
    private AuthLogoutError logoutError;

    public AuthService(
        IAuthProvider authProvider,
        IStateManager stateManagerService,
        IAppService appService,
        IImageService imageService,
        IExternalLoginProvider externalLoginProvider,
        IAppConfigurationService appConfigurationService,
        ILogger<AuthService> logger,
        IBaseServices baseServices) : base(baseServices)
    {
        this.authProvider = authProvider;
        this.authProvider.ConfigureAuthProvider(baseServices.SettingsProvider.AuthServiceSettings.Oidc);
        this.stateManagerService = stateManagerService;
        this.appService = appService;
        this.imageService = imageService;
        this.externalLoginProvider = externalLoginProvider;
        this.appConfigurationService = appConfigurationService;
        this.logger = logger;

        // RegisterAll wires the IRecipient<CallMessage> implementation (Receive); the next two
        // calls add handlers for image and ACS token messages.
        MessengerService.RegisterAll(this);

        MessengerService.Register<ImageMessage>(this, HandleImageMessage);

        MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);

        this.authProvider.SilentLoginCompleted += OnSilentLoginCompleted;

        WhiteLabelling.WhiteLabelling.OnInitialized += (s, e) =>
        {
            whiteLabellingInitTCS.TrySetResult(true);
        };
    }

    /// <summary>
    /// A silent login is handled like an interactive one: the fresh principal goes through
    /// UpdateUser.
    /// </summary>
    private async void OnSilentLoginCompleted(object? sender, EventArgs e)
    {
        await GetClaimsPrincipalAsync();
    }

    /// <summary>
    /// A null principal is returned without touching the current user; a non-null one goes through
    /// UpdateUser, which removes the user if that principal is not authenticated.
    /// </summary>
    public async Task<ClaimsPrincipal?> GetClaimsPrincipalAsync(CancellationToken cancellationToken = default)
    {
        var user = await authProvider.GetClaimsPrincipalAsync(cancellationToken);
        if (user != null)
        {
            UpdateUser(user);
        }
        return user;
    }

    public async Task LoginAsync()
    {
        // The guard accepts LoggingIn as well as Idle, so login can be called again while one is
        // in progress; a call during LoggingOut fails the guard.
        Guard.IsTrue(State == AuthServiceState.Idle || State == AuthServiceState.LoggingIn);

        await whiteLabellingInitTCS.Task;

        State = AuthServiceState.LoggingIn;

        var token = cancellationTokenSource.Token;

        try
        {
            // Meeting id and names come from the navigation query held by AppService; each is null
            // when Query is null or the key is missing.
            var acr = new AcrValues
            {
                Meeting = appService.Query?["meetingid"],
                Brand = WhiteLabelling.WhiteLabelling.Brand,
                FirstName = appService.Query?["firstName"],
                LastName = appService.Query?["lastName"]
            };

            await authProvider.LoginAsync(acr, token);

            // The principal is fetched only if no cancellation was requested during the provider
            // login.
            if (!token.IsCancellationRequested)
            {
                await GetClaimsPrincipalAsync(token);
            }
        }
        catch (Exception ex) when (token.IsCancellationRequested)
        {
            // Exceptions are swallowed only when the token was cancelled; any other failure
            // propagates after finally resets State.
            logger.LogDebug(ex, "AuthService.LoginAsync: login cancelled: {ErrorMessage}", ex.Message);
        }
        finally
        {
            // State returns to Idle whether login succeeded, was cancelled or threw.
            State = AuthServiceState.Idle;
        }
    }

    public async Task LogoutAsync()
    {
        // Logout needs Idle and an existing principal; otherwise a guard throws before State
        // changes.
        Guard.IsTrue(State == AuthServiceState.Idle);
        Guard.IsNotNull(ClaimsUser);

        State = AuthServiceState.LoggingOut;

        var token = cancellationTokenSource.Token;

        try
        {
            // OnLogout subscribers run before the provider logout and before any local state is
            // cleared.
            if (OnLogout != null)
            {
                await OnLogout();
            }

            await authProvider.LogoutAsync(User?.SessionId, token);

            RemoveUser();
        }
        catch (Exception ex) when (token.IsCancellationRequested)
        {
            // On cancellation RemoveUser was not reached, so the user stays signed in locally and
            // OnLogoutCancelled subscribers are told.
            if (OnLogoutCancelled != null)
            {
                await OnLogoutCancelled();
            }
            logger.LogDebug(ex, "AuthService.LoginAsync: logout cancelled: {ErrorMessage}", ex.Message);
        }
        finally
        {
            State = AuthServiceState.Idle;
        }
    }

    /// <summary>
    /// Cancels any login or logout in flight and installs a fresh source, so the next operation
    /// gets an uncancelled token; if the source is already cancelled, only the replacement happens.
    /// </summary>
    public void Cancel()
    {
        if (!cancellationTokenSource.IsCancellationRequested)
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }

        cancellationTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// These generated change hooks persist User and IsLoggedIn under the "auth" context without
    /// awaiting the write.
    /// </summary>
    partial void OnUserChanged(User? value)
    {
        _ = stateManagerService.SetItemAsync("User", value, Context);
    }

    partial void OnIsLoggedInChanged(bool value)
    {
        _ = stateManagerService.SetItemAsync("IsLoggedIn", value, Context);
    }

    private void UpdateUser(ClaimsPrincipal? user)
    {
        // A null or unauthenticated principal counts as signed out and removes the user.
        if (user != null && user.Identity?.IsAuthenticated == true)
        {
            LogoutError = AuthLogoutError.NoError;

            FirstLogin = false;

            // Reference comparison: the same ClaimsPrincipal instance skips remapping and
            // messaging, and any other instance is remapped and re-announced.
            if (user != ClaimsUser)
            {
                ClaimsUser = user;

                var profilePicture = imageService.GetCurrentUserProfilePicture();

                MapClaimsToUser(profilePicture);

                NotificationHelper.RaiseSuccess(AuthNotificationCode.UserChanged);

                // Going from logged out to logged in sets IsLoggedIn, starts polling, sends
                // LoggedIn and authorizes the external login. Later principal changes send a
                // refresh only when an external login was announced and differs from User's; if
                // none was announced, nothing is sent.
                if (!IsLoggedIn)
                {
                    IsLoggedIn = true;

                    StartPollingUserInfo();

                    MessengerService.Send(new LoginMessage(LoginMessageType.LoggedIn, User));
                    AuthorizeExternalLogin();
                }
                else if (authorizedExternalLogin?.Equals(User?.ExternalLogin) == false)
                {
                    RefreshIdentity();
                }
            }
        }
        else
        {
            RemoveUser();
        }
    }

    private void RemoveUser()
    {
        // Revoke runs before User is cleared because it reads User.ExternalLogin to build the
        // revoked identity.
        RevokeExternalLogin();
        ClaimsUser = null;
        User = null;

        NotificationHelper.RaiseSuccess(AuthNotificationCode.UserRemoved);

        // Polling stops and LoggedOut is sent only on the change from logged in, so repeated calls
        // raise UserRemoved each time but send LoggedOut once.
        if (IsLoggedIn)
        {
            IsLoggedIn = false;

            StopPollingUserInfo();

            MessengerService.Send(new LoginMessage(LoginMessageType.LoggedOut));
        }
    }

    private void MapClaimsToUser(string? profilePicture)
    {
        if (ClaimsUser?.Claims != null)
        {
            // Single-valued fields take the first claim of their type, or null if absent; list
            // fields collect every claim of their type, and the role flags use IsInRole.
            User = new User
            {
                SessionId = GetClaimValue("sid"),
                UserId = GetClaimValue("sub"),
                DisplayName = GetClaimValue(JwtClaimTypes.Name),
                GivenName = GetClaimValue(JwtClaimTypes.GivenName),
                FamilyName = GetClaimValue(JwtClaimTypes.FamilyName),
                Email = GetClaimValue(JwtClaimTypes.Email),
                TeamExternalIds = ClaimsUser.FindAll("http://onsight.selrodex.com/claims/team_ext_group").Select(claim => claim.Value).ToList(),
                TenantId = GetClaimValue("tenant_id"),
                TenantName = GetClaimValue("http://onsight.selrodex.com/claims/tenant_name"),
                TenantIdentifier = GetClaimValue("http://onsight.selrodex.com/claims/tenant_identifier"),
                ProfilePicture = profilePicture,
                IsGuest = ClaimsUser.IsInRole("GUEST"),
                IsTenantAdministrator = ClaimsUser.IsInRole("TENANTADMINISTRATOR"),
                IsTenantSuperAdministrator = ClaimsUser.IsInRole("TENANTSUPERADMINISTRATOR"),
                IsCurator = ClaimsUser.IsInRole("CURATOR"),
                Groups = ClaimsUser.FindAll("http://onsight.selrodex.com/claims/group").Select(claim => claim.Value).ToList(),
                VisibleGroups = ClaimsUser.FindAll("http://onsight.selrodex.com/claims/visible_ext_group").Select(claim => claim.Value).ToList()
            };

            // The external login claim is read only for non-guests.
            if (!User.IsGuest)
            {
                User.ExternalLogin = externalLoginProvider.DeserializeExternalLoginClaim(GetClaimValue("http://onsight.selrodex.com/claims/external_login"));
            }

            UpdateAppSettings(GetClaimValue("http://onsight.selrodex.com/claims/app_settings"));
        }
    }

    private void UpdateAppSettings(string? appSettingsString)
    {
        // A missing or empty claim leaves local settings untouched; otherwise the JSON is
        // deserialized with Newtonsoft into RemoteAppSettings and handed to the configuration
        // service.
        if (!string.IsNullOrEmpty(appSettingsString))
        {
            var remoteAppSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<RemoteAppSettings>(appSettingsString);

            appConfigurationService.UpdateLocalAppSettings(remoteAppSettings);
        }
    }

    private string? GetClaimValue(string type)
    {
        return ClaimsUser?.FindFirst(type)?.Value;
    }
    /// <summary>
    /// Start polling the auth server for new user info.
    /// </summary>
    private void StartPollingUserInfo()
    {
        // Any earlier poll loop is cancelled before a new source is created.
        StopPollingUserInfo();

        pollUserInfoCts = new CancellationTokenSource();

        // The poll task is not awaited; it runs until logout, cancellation or user removal.
        _ = PollUserInfoAsync(UserInfoPollPeriodMs, pollUserInfoCts.Token);
    }

    /// <summary>
    /// Stop polling the auth server for new user info.
    /// </summary>
    private void StopPollingUserInfo()
    {
        if (pollUserInfoCts != null)
        {
            pollUserInfoCts.Cancel();
            pollUserInfoCts.Dispose();
            pollUserInfoCts = null;
        }
    }

    private async Task PollUserInfoAsync(int intervalMs, CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(intervalMs));

        // IsLoggedIn and the token are checked before each wait; a cancellation during the wait
        // makes WaitForNextTickAsync throw OperationCanceledException, which ends the task.
        while (IsLoggedIn && !cancellationToken.IsCancellationRequested && await timer.WaitForNextTickAsync(cancellationToken))
        {
            if (await GetClaimsPrincipalAsync(cancellationToken) != null)
            {
                retryCount = 0;

                continue;
            }

            retryCount++;
            logger.LogDebug("PollUserInfoAsync: Failed to poll auth server. Attempt: {RetryCount}", retryCount);

            // Example: six polls fail in a row; on the sixth, retryCount is 6 > 5, so LogoutError
            // becomes PollingFailed and RemoveUser clears IsLoggedIn, which ends the loop.
            if (retryCount > 5)
            {
                logger.LogInformation("PollUserInfoAsync: Failed to reconnect to the auth server. Logging user out.");
                LogoutError = AuthLogoutError.PollingFailed;
                RemoveUser();
            }
        }

        StopPollingUserInfo();
    }

    /// <summary>
    /// RefreshIdentity, AuthorizeExternalLogin and RevokeExternalLogin each turn User.ExternalLogin
    /// into an Identity and send it with their own message type. They do nothing when there is no
    /// external login, and they differ only in how they set authorizedExternalLogin.
    /// </summary>
    private void RefreshIdentity()
    {
        if (User?.ExternalLogin != null)
        {
            var identity = ToIdentity(User.ExternalLogin);

            SendAuthenticationMessage(IdentityMessageType.Refreshed, identity);

            authorizedExternalLogin = User.ExternalLogin;
        }
    }

    private void AuthorizeExternalLogin()
    {
        if (User?.ExternalLogin != null)
        {
            var identity = ToIdentity(User.ExternalLogin);

            SendAuthenticationMessage(IdentityMessageType.Authorized, identity);

            authorizedExternalLogin = User.ExternalLogin;
        }
    }

    private void RevokeExternalLogin()
    {
        if (User?.ExternalLogin != null)
        {
            var identity = ToIdentity(User.ExternalLogin);

            SendAuthenticationMessage(IdentityMessageType.Revoked, identity);

            authorizedExternalLogin = null;
        }
    }

    /// <summary>
    /// ClaimsUser falls back to an empty principal; the IdP type is always Microsoft, and the
    /// authority and tokens are copied from the external login.
    /// </summary>
    private Identity ToIdentity(ExternalLogin externalLogin)
    {
        return new Identity
        {
            User = ClaimsUser ?? new(),
            Idp = new Models.Settings.Identity.IdpSettings
            {
                Type = IdentityType.Microsoft,
                Authority = externalLogin.Authority,
            },
            AccessToken = externalLogin.AccessToken,
            RefreshToken = externalLogin.RefreshToken,
            IdentityToken = externalLogin.IdToken,
            AccessTokenExpiration = externalLogin.ExpiresAt,
            Scope = externalLogin.Scope
        };
    }

    private void SendAuthenticationMessage(IdentityMessageType type, Identity identity)
    {
        MessengerService.Send(new IdentityMessage
        {
            Type = type,
            Identity = identity
        });
    }

    /// <summary>
    /// A disconnected call logs a guest out; failures, such as the Idle guard tripping during
    /// another operation, are logged and not rethrown.
    /// </summary>
    public async void Receive(CallMessage message)
    {
        if (message.State == Models.Call.CallState.Disconnected && (User?.IsGuest ?? false))
        {
            try
            {
                await LogoutAsync();
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, "AuthService.Receive: guest logout failed: {ErrorMessage}", ex.Message);
            }
        }
    }

    private void HandleImageMessage(object sender, ImageMessage message)
    {
        // Only an image whose item Id is empty is applied to the current user; User is changed in
        // place, so the property change is raised by hand.
        if (message.Type == ImageMessageType.GotProfilePicture && message.Item.Id == string.Empty && User != null)
        {
            User.ProfilePicture = message.Item.Image;

            NotificationHelper.RaiseSuccess(AuthNotificationCode.UserChanged);

            OnPropertyChanged(nameof(User));
        }
    }

    private void HandleAcsTokenMessage(object sender, AcsTokenMessage message)
    {
        AcsUserId = message.AcsUserId;
    }
}
