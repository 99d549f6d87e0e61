/*
 * Declares a workflow view model that raises notifications typed by FlowNotificationCodeDM and
 * exposes a settable observable workflow collection, an async get command and a SortBy method
 * taking a SortOrder.
 */
using System.ComponentModel;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IWorkflowViewModel : IViewModelBase, INotifyPropertyChanged, INotificationRaiser<FlowNotificationCodeDM>
{
    ObservableCollection<WorkflowDM> Workflows { get; set; }

    IAsyncRelayCommand GetWorkflowsCommand { get; }

    void SortBy(SortOrder sortOrder);
}
