/*
 * Chat service contract tied to one possibly-null thread, exposing its state and a settable
 * IsActive flag, with methods to send a message and clear messages.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Utility.Notification;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IIdaChatService : IServiceBase<ChatNotificationCode>, INotifyPropertyChanged
{
    string LocalUserId { get; }
    bool IsActive { get; set; }
    IdaChatThread? IdaChatThread { get; }
    IdaChatServiceState State { get; }
    Task<bool> ClearChatMessagesAsync();

    Task<IdaChatMessage> SendChatMessageAsync(string message);
}
