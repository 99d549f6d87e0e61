/*
 * Debug contract for assembling a multi-participant call: searchable and selected ContactDM
 * collections, the RegistrationState, commands to add, remove or clear selected contacts, and a
 * StartCallCommand taking a bool. ObservableCollection raises change events, so a bound view sees
 * items added or removed.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.DebugViewModels
{
    public interface IMultiParticipantCommunicationViewModel : INotifyPropertyChanged
    {
        ObservableCollection<ContactDM> SearchableContacts { get; }
        ObservableCollection<ContactDM> SelectedContacts { get; }
        RegistrationState RegistrationState { get; }
        IAsyncRelayCommand<ContactDM> AddContactCommand { get; }
        IAsyncRelayCommand<ContactDM> RemoveContactCommand { get; }
        IAsyncRelayCommand ClearSelectedContactsCommand { get; }
        IAsyncRelayCommand<bool> StartCallCommand { get; }
    }
}
