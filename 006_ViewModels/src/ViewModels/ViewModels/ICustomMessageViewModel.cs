/*
 * Login message contract: the message text, whether it was accepted, and async commands to accept
 * it or log out.
 */
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public interface ICustomMessageViewModel : IViewModelBase
{

    #region Constants

    /// <summary>
    /// This is a constant on the interface, so callers can read it as
    /// ICustomMessageViewModel.AcceptedMessageKey without an instance.
    /// </summary>
    public const string AcceptedMessageKey = "AcceptedLoginMessage";

    #endregion

    #region Properties

    public string LoginMessage { get; set; }

    public bool LoginMessageAccepted { get; set; }

    #endregion

    #region Commands

    public IAsyncRelayCommand LogoutCommand { get; }

    public IAsyncRelayCommand AcceptCommand { get; }

    #endregion

}
