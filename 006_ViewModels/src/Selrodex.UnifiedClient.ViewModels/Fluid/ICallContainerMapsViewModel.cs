/*
 * Async create, read, update and delete for call-id-to-container-id maps. Reads return strings,
 * and add and update report success as bool.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Fluid
{
    public interface ICallContainerMapsViewModel : INotifyPropertyChanged
    {
        Task<string> GetAllCallContainerMapsAsync();
        Task<string> GetCallContainerMapAsync(string callId);
        Task<bool> AddCallContainerMapAsync(string callId, string containerId);
        Task<bool> UpdateCallContainerMapAsync(string callId, string containerId);
        Task DeleteCallContainerMapAsync(string callId);
    }
}
