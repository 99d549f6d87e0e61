/*
 * Mirrors the analytics service's embeddables as a mapped list for display. Both loading methods
 * set IsBusy and hand the work to the service. IsBusy is cleared only when the service raises a
 * change on Embeddables, which also remaps the whole list.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Analytics;
using Selrodex.UnifiedClient.Utility.Extensions;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using Selrodex.UnifiedClient.ViewModels.Models.Analytics;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class AnalyticsViewModel : ViewModelBase, IAnalyticsViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IMapper _mapper;

        [ObservableProperty]
        private PowerBIEmbeddableDMList _embeddables = new();

        public AnalyticsViewModel(IAnalyticsService analyticsService,
                                  IMapper mapper)
        {
            _analyticsService = analyticsService;
            _mapper = mapper;

            ((INotifyPropertyChanged)analyticsService).RegisterPropertyChangedCallback(nameof(IAnalyticsService.Embeddables), 
                HandleEmbeddablesChanged);
        }

        /// <summary>
        /// Returns without waiting for the service. IsBusy stays true until the Embeddables change
        /// callback runs.
        /// </summary>
        public void GetEmbeddablesInBackground()
        {
            IsBusy = true;
            _analyticsService.GetEmbeddablesInBackground();

        }

        public async Task GetEmbeddablesAsync()
        {
            IsBusy = true;
            // Completing this await does not clear IsBusy; HandleEmbeddablesChanged does that.
            await _analyticsService.GetEmbeddablesAsync();
        }

        private void HandleEmbeddablesChanged()
        {
            // Replaces the whole list with a fresh mapping instead of updating items in place.
            Embeddables = _mapper.Map<PowerBIEmbeddableDMList>(_analyticsService.Embeddables);
            IsBusy = false; 
        }
    }
}
