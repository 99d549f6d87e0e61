/*
 * Exposes a chat thread's participant ids, an async command that takes
 * AddParticipantToChatParameters, and an event carrying ContactActionEventArgs, with property
 * changes notified to the view.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAddParticipantToChatViewModel : INotifyPropertyChanged
{
    List<string> ChatThreadParticipantIds { get; }
    IAsyncRelayCommand<AddParticipantToChatParameters> AddParticipantToChatCommand { get; }
    event EventHandler<ContactActionEventArgs> CommandCompletedEvent;
}
