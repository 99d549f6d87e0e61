using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Api.Flow;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Flow;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Service class for getting access to Flow data and API's
/// </summary>
public partial class FlowService : ServiceBase<FlowNotificationCode>, IFlowService
{
    private readonly IFlowWebProvider flowWebProvider;
    private readonly IIdentityService identityService;
    private readonly IAppConfigurationService appConfigurationService;

    /// <summary>
    /// Constructs a new <see cref="FlowService"/> object
    /// </summary>
    /// <param name="flowWebProvider">The flow web provider to use when making web calls</param>
    /// <param name="identityService">The identity service to get identity</param>
    /// <param name="appConfigurationService">The service used to ensure context on app feature flags</param>
    /// <param name="baseServices">The <see cref="IBaseServices"/> service for getting base services.</param>
    public FlowService(IFlowWebProvider flowWebProvider, IIdentityService identityService, IAppConfigurationService appConfigurationService, IBaseServices baseServices)
        : base(baseServices)
    {
        this.flowWebProvider = flowWebProvider;
        this.identityService = identityService;
        this.appConfigurationService = appConfigurationService;
        MessengerService.Register<AppConfigurationMessage>(this, async (_, m) => { if (m.Type == AppConfigurationMessageType.Configured) { await GetWorkflowsAsync(); await GetJobsAsync(); } });
    }

    /// <summary>
    /// List of the jobs loaded
    /// </summary>
    [ObservableProperty]
    private List<ScheduledJob> jobs = new List<ScheduledJob>();

    /// <summary>
    /// List of the workflows loaded.
    /// </summary>
    [ObservableProperty]
    private List<Workflow> workflows = new ();

    /// <summary>
    /// Gets a list of the scheduled jobs
    /// </summary>
    /// <returns>A task to asynchronously wait on.</returns>
    public async Task GetJobsAsync()
    {
        if (!await appConfigurationService.IsEnabledAsync("Flow"))
        {
            Console.WriteLine("Flow Feature Flag is disabled. Skipping Flow initialization.");
            return;
        }

        if (!identityService.IsAuthorized(IdentityType.Flow))
        {
            return;
        }

        try
        {
            List<ScheduledJob>? flowJobs = await flowWebProvider.GetJobsAsync();
            List<FlowUser>? flowUsers = await flowWebProvider.GetUsersAsync();
            List<ScheduledJob> tempJobs = new List<ScheduledJob>();

            // Update the usernames in the jobs list
            if (flowJobs != null)
            {
                foreach (var job in flowJobs)
                {
                    if (flowUsers != null)
                    {
                        foreach (var user in job.Users)
                        {
                            user.UserName = flowUsers.FirstOrDefault(x => x.UserId == user.ObjectId)?.Name;
                        }
                    }

                    tempJobs.Add(job);
                }
            }

            Jobs = tempJobs;
        }
        catch (HttpRequestException e)
        {
            NotificationHelper.RaiseError(e.StatusCode == HttpStatusCode.Unauthorized ? FlowNotificationCode.Unauthorized : FlowNotificationCode.NetworkError, new FlowNetworkErrorDetails(e.StatusCode));
        }
    }

    /// <summary>
    /// Gets a list of workflows.
    /// </summary>
    /// <returns>A task to asynchronously wait on.</returns>
    public async Task GetWorkflowsAsync()
    {
        if (!await appConfigurationService.IsEnabledAsync("Flow"))
        {
            Console.WriteLine("Flow Feature Flag is disabled. Skipping Workflow initialization.");
            return;
        }

        if (!identityService.IsAuthorized(IdentityType.Flow))
        {
            return;
        }

        try
        {
            List<Workflow>? flowWorkflows = await flowWebProvider.GetWorkflowsAsync();

            if (flowWorkflows != null)
            {
                Workflows = flowWorkflows;
            }
        }
        catch (HttpRequestException e)
        {
            NotificationHelper.RaiseError(e.StatusCode == HttpStatusCode.Unauthorized ? FlowNotificationCode.Unauthorized : FlowNotificationCode.NetworkError, new FlowNetworkErrorDetails(e.StatusCode));
        }
    }
}
