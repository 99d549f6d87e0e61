using CommunityToolkit.Mvvm.Messaging;
namespace Selrodex.UnifiedClient.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using Messages;
using PlatformInterfaces;
using PlatformInterfaces.Models.Branch;

/// <summary>
/// BranchIO service that tracks Branch link sessions and the Branch feature state
/// </summary>
/// <seealso cref="ServiceBase" />
/// <seealso cref="IBranchIOService" />
public partial class BranchIOService : ServiceBase, IBranchIOService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BranchIOService" /> class.
    /// </summary>
    /// <param name="appConfigurationService"></param>
    /// <param name="branchIOProvider"></param>
    /// <param name="authService"></param>
    /// <param name="appService"></param>
    /// <param name="baseServices"></param>
    public BranchIOService(
        IAppConfigurationService appConfigurationService,
        IBranchIOProvider branchIOProvider,
        IAuthService authService,
        IAppService appService,
        IBaseServices baseServices) : base(baseServices)
    {
        _appConfigurationService = appConfigurationService;
        _branchIOProvider = branchIOProvider;
        _authService = authService;
        _appService = appService;
        BranchSession = _branchIOProvider.LastBranchLinkClick;

        _branchIOProvider.BranchLinkClicked += _branchIOProvider_BranchLinkClicked;

        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
    }
    
    /// <summary>
    /// Gets a value indicating whether the Branch feature is enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if the Branch feature is enabled; otherwise, <c>false</c>.
    /// </value>
    [ObservableProperty] private bool _branchFeatureEnabled;
    
    /// <summary>
    /// Gets the branch session.
    /// </summary>
    /// <value>
    /// The branch session.
    /// </value>
    [ObservableProperty] private BranchSession _branchSession;
    
    /// <summary>
    /// The application configuration service
    /// </summary>
    private readonly IAppConfigurationService _appConfigurationService;
    
    /// <summary>
    /// The branch io provider
    /// </summary>
    private readonly IBranchIOProvider _branchIOProvider;
    
    /// <summary>
    /// The authentication service
    /// </summary>
    private readonly IAuthService _authService;
    
    /// <summary>
    /// The application service
    /// </summary>
    private readonly IAppService _appService;

    /// <summary>
    /// Handles the application configuration message.
    /// </summary>
    /// <param name="o">The o.</param>
    /// <param name="loginMessage">The login message.</param>
    private async void HandleAppConfigMessage(object o, AppConfigurationMessage loginMessage)
    {
        if (loginMessage.Type == AppConfigurationMessageType.Configured
            || loginMessage.Type == AppConfigurationMessageType.Reset)
        {
            BranchFeatureEnabled = await _appConfigurationService.IsEnabledAsync("BranchIO");
        }
    }

    /// <summary>
    /// Handles the BranchLinkClicked event of the _branchIOProvider control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="BranchLinkClickedEventArgs"/> instance containing the event data.</param>
    private void _branchIOProvider_BranchLinkClicked(object sender, BranchLinkClickedEventArgs e)
    {
        BranchSession = e.BranchSession;

        // store the URL of the Branch link to be opened in a new tab after login.
        var referringLinkUri = new Uri(BranchSession.ReferringLink);
        _appService.ConfigureNavigationState(referringLinkUri.PathAndQuery);

        // if the user is not logged in then sign the user in
        if (!_authService.IsLoggedIn)
        {
            _authService.Cancel();
            _authService.LoginAsync();
        }
    }
}
