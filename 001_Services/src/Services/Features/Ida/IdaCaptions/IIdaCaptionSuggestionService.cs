/*
 * Service contract for caption suggestions: a request takes a message plus its history and returns
 * a plain Task, with suggestions held in a property and clearable.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IIdaCaptionSuggestionService : IServiceBase, INotifyPropertyChanged
{
    bool IsEnabled { get; }
    IdaSuggestedResponseList SuggestedResponses { get; }
    Task GetSuggestionAsync(IdaMessage request, IEnumerable<IdaMessage> history);
    void ClearSuggestions();
}
