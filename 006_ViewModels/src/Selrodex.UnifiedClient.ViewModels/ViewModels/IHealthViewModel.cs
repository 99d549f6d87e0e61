using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.Health;
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IHealthViewModel : IViewModelBase
{
    /// <summary>
    /// Actual App Health
    /// </summary>
    HealthStatus AppHealth { get; }

    /// <summary>
    /// Actual Health Check Results Collections.
    /// </summary>
    List<HealthCheckResultsCollectionDM> HealthCheckResultsCollections { get; }

    /// <summary>
    /// The time that the healthchecks were last performed. Set via ResponseTimestamp.
    /// </summary>
    DateTime LastCheckedTime { get; }

    /// <summary>
    /// This command is the trigger for running healthchecks
    /// </summary>
    IAsyncRelayCommand RunHealthCheckCommand { get; }
}
