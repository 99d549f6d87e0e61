/*
 * Contract for one API client secret row: read-only identity and secret text, two async commands,
 * and INotifyPropertyChanged so bindings can see Secret, IsSecretAvailable and IsSecretVisible
 * change.
 */
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient;

public interface IApiClientSecretViewModel : IViewModelBase, INotifyPropertyChanged
{
    #region Properties

    string Id { get; }

    string ClientId { get; }

    string SecretPrefix { get; }

    /// <summary>
    /// The secret, or the hidden/masked secret
    /// </summary>
    string Secret { get; }

    bool IsSecretAvailable { get; }

    bool IsSecretVisible { get; }

    #endregion

    #region Commands

    IAsyncRelayCommand SecretClickCommand { get; }

    IAsyncRelayCommand DeleteSecretCommand { get; }

    #endregion
}
