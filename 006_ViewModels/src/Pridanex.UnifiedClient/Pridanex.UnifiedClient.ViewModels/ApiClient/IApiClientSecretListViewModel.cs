using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient
{
    public interface IApiClientSecretListViewModel : IViewModelBase, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// This is troubleshooting data stored locally.
        /// It matches the IDP client
        /// </summary>
        string LocalClientId { get; }

        IEnumerable<IApiClientSecretViewModel> ApiClientSecrets { get; }

        bool IsCreateNewEnabled { get; }

        #endregion

        #region Commands

        IAsyncRelayCommand AddNewCommand { get; }

        #endregion
    }
}
