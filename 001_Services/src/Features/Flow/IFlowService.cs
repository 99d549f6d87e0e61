/*
 * Service contract exposing scheduled-job and workflow lists as properties; both load methods
 * return result-less Tasks, and changes surface through INotifyPropertyChanged.
 */
using Selrodex.UnifiedClient.Services.Models.Flow;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IFlowService : IServiceBase<FlowNotificationCode>, INotifyPropertyChanged
    {

        List<ScheduledJob> Jobs { get; }
        List<Workflow> Workflows { get; }

        Task GetJobsAsync();

        Task GetWorkflowsAsync();

    }
}
