/*
 * Web provider contract returning lists of scheduled jobs, flow users and workflows
 * asynchronously, with a constant APIName identifier.
 */
using Selrodex.UnifiedClient.Services.Models.Flow;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IFlowWebProvider
{
    public const string APIName = "FLOW_REST_API";

    Task<List<ScheduledJob>> GetJobsAsync();

    Task<List<FlowUser>> GetUsersAsync();

    Task<List<Workflow>> GetWorkflowsAsync();

}
