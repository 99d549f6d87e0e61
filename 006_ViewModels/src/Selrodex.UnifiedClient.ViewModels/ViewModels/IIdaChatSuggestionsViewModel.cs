using Selrodex.UnifiedClient.ViewModels.Models;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels
{
    public interface IIdaChatSuggestionsViewModel
    {
        IdaSuggestedResponseDMList SuggestedResponses { get; }
        bool IsEnabled { get; }
        bool IsStarted { get; }
        /// <summary>
        /// Asynchronously initializes and starts the IDA chat suggestions with the user and chat
        /// </summary>
        /// <returns></returns>
        Task StartAsync();
        /// <summary>
        /// Initializes and starts the IDA chat suggestions with the user and chat
        /// </summary>
        void Start();
        /// <summary>
        /// Stops IDA chat suggestions
        /// </summary>
        void Stop();
    }
}
