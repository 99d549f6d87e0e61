using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.Health;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using HealthStatus = Selrodex.UnifiedClient.ViewModels.Models.Health.HealthStatus;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class HealthViewModel : ViewModelBase, IHealthViewModel
    {
        private readonly HealthCheckService _healthCheckService;
        private readonly IMapper _mapper;

        /// <summary>
        /// A dictionary containing user-friendly strings for each category of HealthCheck Tag
        /// </summary>
        /// <remarks>
        /// The HealthCheck Tags we assign to each one are meant to be computer-friendly and usually specific, hence
        /// using one set of tags to create an entire page is less than ideal.
        /// 
        /// Ergo a dictionary of user friendly strings are used to provide those names.
        /// </remarks>
        private static readonly Dictionary<string, string> healthCheckNameDictonary = new Dictionary<string, string>() {
            { "CALL_RECORDING_API", "Call Recording API" },
            { "CALL_TRANSCRIPTION_API", "Call Transcription API" }
        };

        [ObservableProperty]
        private HealthStatus appHealth = HealthStatus.Unhealthy;

        [ObservableProperty]
        private List<HealthCheckResultsCollectionDM> healthCheckResultsCollections = new List<HealthCheckResultsCollectionDM>();

        [ObservableProperty]
        private DateTime lastCheckedTime = DateTime.UtcNow;

        public HealthViewModel(HealthCheckService healthCheckService, IMapper mapper)
        {
            _healthCheckService = healthCheckService;
            _mapper = mapper;
        }

        [RelayCommand]
        public async Task RunHealthCheckAsync()
        {
            IsBusy = true;

            HealthReport results = await _healthCheckService.CheckHealthAsync();

            // Set overall application health status
            AppHealth = _mapper.Map<HealthStatus>(results.Status);

            // Check for results
            if (results.Entries != null)
            {
                // Map results from AspNet ServerHealth service to our internal model

                var resultsList = new List<HealthCheckResultDM>(results.Entries.Select(e => new HealthCheckResultDM()
                    {
                        Name = e.Key,
                        Status = _mapper.Map<HealthStatus>(e.Value.Status),
                        Description = GetDescription(e.Value),
                        Tags = e.Value.Tags.ToList()
                    }));

                HealthCheckResultsCollections = GroupHealthCheckResultsByTags(resultsList);
            }

            // Capture time the last health check occurred
            LastCheckedTime = DateTime.UtcNow.ToLocalTime();

            IsBusy = false;
        }

        /// <summary>
        /// Groups HealthChecks together by each tag they contain
        /// </summary>
        /// <param name="healthCheckResults">HealthChecks to search within</param>
        /// <returns>One HealthCheck group per distinct tag</returns>
        private static List<HealthCheckResultsCollectionDM> GroupHealthCheckResultsByTags(List<HealthCheckResultDM>? healthCheckResults)
        {
            var groupedCollections = new List<HealthCheckResultsCollectionDM>();

            if (healthCheckResults != null)
            {
                foreach (var tag in healthCheckResults.SelectMany(p => p.Tags).Distinct())
                {
                    var matchingResults = healthCheckResults.FindAll(s => s.Tags.Contains(tag));

                    groupedCollections.Add(new HealthCheckResultsCollectionDM()
                    {
                        Name = healthCheckNameDictonary[tag],
                        HealthCheckResults = matchingResults,
                        Status = matchingResults.TrueForAll(s => s.Status == HealthStatus.Healthy) ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                    });
                }
            }

            return groupedCollections;
        }

        private static string GetDescription(HealthReportEntry entry)
        {
            string description = string.Empty;

            // Get description from HealthReportEntry, otherwise get description from exception
            if (entry.Description != null && !string.IsNullOrWhiteSpace(entry.Description))
            {
                description = entry.Description;
            }
            else if (entry.Exception != null && !string.IsNullOrWhiteSpace(entry.Exception.Message))
            {
                description = entry.Exception.Message;
            }

            return description;
        }
    }
}
