using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IConnectingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The name associated with the caller
        /// </summary>
        string CallerName { get; }

        /// <summary>
        /// The photo URL associated with the caller
        /// </summary>
        string CallerPhoto { get; }

        /// <summary>
        /// Whether the call is still connecting
        /// </summary>
        bool IsConnecting { get; }

        /// <summary>
        /// Whether this call was triggered by a push notification
        /// </summary>
        bool IsIncomingViaPushNotification { get; }

        /// <summary>
        /// Whether this call is incoming
        /// </summary>
        bool IsIncoming { get; }

        /// <summary>
        /// Whether this call is a Teams meeting or 1:1 call
        /// </summary>
        bool IsTeamsMeeting { get; }

        /// <summary>
        /// The knowledge container id for this call
        /// </summary>
        string KnowledgeCollectionId { get; }

        IAsyncRelayCommand HangupCallCommand { get; }
        IAsyncRelayCommand<bool> AcceptCommand { get; }
        IAsyncRelayCommand RejectCommand { get; }
        CallState CallState { get; }
        List<string> ConnectingParticipantNames { get; }
        ObservableCollection<string> ConnectingParticipantProfilePictures { get; }

        /// <summary>
        /// Event indicating the call has started
        /// </summary>
        event EventHandler CallStarted;
    }
}
