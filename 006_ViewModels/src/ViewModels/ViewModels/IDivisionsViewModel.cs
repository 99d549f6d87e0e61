/*
 * Divisions contract: whether divisions are enabled, the division and Entra group lists, the
 * current User and an app read-all flag. Async commands initialize the view model, create or
 * update a division, toggle divisions, and delete a division by a string id. Notifications use
 * DivisionNotificationCode.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;


public interface IDivisionsViewModel : IViewModelBase<DivisionNotificationCode>
{
    #region Properties

    public bool Enabled { get; }

    public List<DivisionDM> Divisions { get; }

    public List<EntraGroupDM> EntraGroups { get; }

    public User User { get; }

    public bool IsAppReadAllEnabled { get; }

    #endregion

    #region Commands

    public IAsyncRelayCommand InitializeCommand { get; }

    /// <summary>
    /// One command takes a DivisionRequestDM for both creating and updating.
    /// </summary>
    public IAsyncRelayCommand<DivisionRequestDM> CreateUpdateDivisionCommand { get; }

    public IAsyncRelayCommand ToggleDivisionsCommand { get; }

    public IAsyncRelayCommand<string> DeleteDivisionCommand { get; }

    #endregion
}
