/*
 * Contract for editing one API client: editable name, description, grant types, redirect URLs and
 * PKCE flag, read-only state flags and a secret list, with async save and delete commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models.ApiClient;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient
{
    public interface IApiClientViewModel : IViewModelBase, INotifyPropertyChanged
    {
        #region GrantTypeOptions

        /// <summary>
        /// Keys for the Grant Type Options Dictionary. The values are enum values from ApiClientGrantType.
        /// </summary>
        public const string AuthCodeGrantTypeOption = "Authorization Code";
        /// <summary>
        /// Interface constants are reached through the interface name, as in
        /// IApiClientViewModel.ClientCredentialsGrantTypeOption, not through an implementing
        /// instance.
        /// </summary>
        public const string ClientCredentialsGrantTypeOption = "Client Credentials";

        #endregion

        #region Properties

        string Id { get; }

        string LocalId { get; }

        string Name { get; set; }

        string Description { get; set; }

        IApiClientSecretListViewModel Secrets { get; }

        IEnumerable<string> GrantTypes { get; set; }

        /// <summary>
        /// Url is a nested type of the concrete ApiClientViewModel class, so this interface depends
        /// on that implementation type.
        /// </summary>
        List<ApiClientViewModel.Url> PostLogoutRedirectUrls { get; set; }

        List<ApiClientViewModel.Url> RedirectUrls { get; set; }

        bool RequirePkce { get; set; }

        bool IsUpdateEnabled { get; }

        bool IsCreateEnabled { get; }

        bool IsRequirePkceDisabled { get; }

        System.DateTimeOffset LastUpdated { get; }

        Dictionary<string, ApiClientGrantType> GrantTypeOptions { get; }

        #endregion

        #region Commands

        IAsyncRelayCommand SaveCommand { get; }

        IAsyncRelayCommand DeleteCommand { get; }

        #endregion
    }
}
