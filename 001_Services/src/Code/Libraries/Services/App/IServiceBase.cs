/*
 * Declares the base of every service: property change notification plus an Initialization task
 * that callers can await.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IServiceBase : INotifyPropertyChanged
    {
        Task Initialization { get; }
    }
}
