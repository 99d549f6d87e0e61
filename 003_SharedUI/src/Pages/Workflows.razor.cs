/*
 * Code-behind for a workflow page. On initialization it calls InitializeTracking and
 * SetBindingContext, subscribes the notification helper to the view model's NotificationRaised
 * event, and runs the view model's fetch command. Assigning SortOrder passes the value to SortBy,
 * and View sets MaxColumns to three for grid or one for list. Dispose unsubscribes the handler
 * before calling the base Dispose.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

public partial class Workflows : IDisposable
{
    [Inject] private IWorkflowViewModel workflowViewModel { get; set; } = null!;
    private AlertNotificationHelper notification = new();
    private int MaxColumns = 3;

    private SortOrder sortOrder = SortOrder.Ascending;

    /// <summary>
    /// Each assignment calls SortBy, even when the value is unchanged.
    /// </summary>
    public SortOrder SortOrder { get => sortOrder; set { sortOrder = value; workflowViewModel.SortBy(sortOrder); } }

    protected override void OnInitialized()
    {
        InitializeTracking("pages", new[] { "workflows" });
        SetBindingContext(workflowViewModel);
        workflowViewModel.NotificationRaised += notification.NotificationRaisedHandler;
        GetWorkflows();
    }

    public new void Dispose()
    {
        if (notification is not null)
        {
            workflowViewModel.NotificationRaised -= notification.NotificationRaisedHandler;
        }
        base.Dispose();
    }

    private void GetWorkflows()
    {
        notification.Reset();
        workflowViewModel.GetWorkflowsCommand.Execute(null);
    }

    public enum Views
    {
        GridView, ListView
    };

    /// <summary>
    /// A value other than the two named members leaves MaxColumns as it was.
    /// </summary>
    public void View(Views viewType)
    {
        if (viewType == Views.GridView)
        {
            MaxColumns = 3;
        }
        else if (viewType == Views.ListView)
        {
            MaxColumns = 1;
        }
    }
}
