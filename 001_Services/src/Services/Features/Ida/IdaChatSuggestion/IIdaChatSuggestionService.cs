/*
 * Suggestion service contract with a start and stop lifecycle: StartAsync is asynchronous, Stop is
 * synchronous, and IsStarted and SuggestedResponses expose current state.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IIdaChatSuggestionService : IServiceBase, INotifyPropertyChanged
{
    bool IsEnabled { get; }
    bool IsStarted { get; }
    IdaSuggestedResponseList SuggestedResponses { get; }

    Task StartAsync();

    void Stop();
}
