/*
 * Keeps a mapped copy of the analytics service's IdaEmbeddables and a busy flag. Both fetch
 * methods set IsBusy and ask the service to load, but neither clears the flag. The constructor's
 * callback on the service's IdaEmbeddables change remaps the list and clears IsBusy, so the flag
 * stays true until the service reports a change.
 */
using System.ComponentModel;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.Analytics;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class IdaDashboardViewModel : ViewModelBase, IIdaDashboardViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IMapper _mapper;

        [ObservableProperty]
        private PowerBIEmbeddableDMList _idaEmbeddables = new PowerBIEmbeddableDMList();

        public IdaDashboardViewModel(IAnalyticsService analyticsService, IMapper mapper)
        {
            _analyticsService = analyticsService;
            _mapper = mapper;
            ((INotifyPropertyChanged)analyticsService).RegisterPropertyChangedCallback(nameof(IAnalyticsService.IdaEmbeddables), HandleIdaEmbeddablesChanged);
        }
        /// <summary>
        /// Returns as soon as the service call returns; IsBusy is cleared only later, by
        /// HandleIdaEmbeddablesChanged.
        /// </summary>
        public void GetIdaEmbeddablesInBackground()
        {
            IsBusy = true;
            _analyticsService.GetIdaEmbeddablesInBackground();
        }

        /// <summary>
        /// Awaiting the service does not reset IsBusy here; that still waits for the service's
        /// property change.
        /// </summary>
        public async Task GetIdaEmbeddablesAsync()
        {
            IsBusy = true;
            await _analyticsService.GetIdaEmbeddablesAsync();
        }

        private void HandleIdaEmbeddablesChanged()
        {
            // Replaces the whole list with a newly mapped object, so bindings see one
            // IdaEmbeddables change and not edits to the old list.
            IdaEmbeddables = _mapper.Map<PowerBIEmbeddableDMList>(_analyticsService.IdaEmbeddables);
            IsBusy = false;
        }
    }
}
