using System;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// A service that instances IContactsService and updates the currently running service depending on the selected type
/// </summary>
public interface IContactsServiceSingleton : IServiceBase, INotifyPropertyChanged
{
    /// <summary>
    /// The instance of the currently selected IContactsService
    /// </summary>
    IContactsService Instance { get; }

    /// <summary>
    /// Which contacts service is currently running.
    /// </summary>
    ContactsServiceType Type { get; set; }

    event EventHandler InstanceChanged;
}
