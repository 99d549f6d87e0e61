/*
 * Turns the suggestion service's raw suggested responses into display models for the UI. The
 * constructor registers a callback on the service's SuggestedResponses property. Each time that
 * property changes, the whole list is rebuilt as IdaSuggestedResponseDM items and assigned to the
 * observable SuggestedResponses. IsEnabled, IsStarted, StartAsync and Stop pass straight through
 * to the same service.
 */
using System.Collections.Generic;
using Selrodex.UnifiedClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels
{

    /// <summary>
    /// The Ida Chat Response Suggestion view model.
    /// </summary>
    public partial class IdaChatSuggestionsViewModel : ViewModelBase, IIdaChatSuggestionsViewModel
    {
        private readonly IIdaChatSuggestionService _idaSuggestionService;

        [ObservableProperty]
        private IdaSuggestedResponseDMList _suggestedResponses = new();

        public IdaChatSuggestionsViewModel(IIdaChatSuggestionService idaSuggestionService)
        {
            _idaSuggestionService = idaSuggestionService;
            // Registering here means suggestions only flow in after construction; nothing is
            // converted until the service first reports a change.
            _idaSuggestionService.RegisterPropertyChangedCallback(nameof(_idaSuggestionService.SuggestedResponses), HandleSuggestedResponsesChanged);
        }

        private void HandleSuggestedResponsesChanged()
        {
            IdaSuggestedResponseDMList responses = new();
            List<IdaSuggestedResponse> suggestedResponses = _idaSuggestionService.SuggestedResponses;
            foreach (IdaSuggestedResponse response in suggestedResponses)
            {
                IdaSuggestedResponseDM svm = new IdaSuggestedResponseDM(response);
                responses.Add(svm);
            }
            // Assigning a freshly built list goes through the generated setter, which raises the
            // property-changed notification; adding to the existing list would not pass through
            // it.
            SuggestedResponses = responses;
        }

        public bool IsEnabled => _idaSuggestionService.IsEnabled;
        public bool IsStarted => _idaSuggestionService.IsStarted;

        public async Task StartAsync()
        {
            await _idaSuggestionService.StartAsync();
        }
        public void Stop()
        {
            _idaSuggestionService.Stop();
        }
    }
}
