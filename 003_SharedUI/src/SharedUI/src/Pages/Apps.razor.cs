/*
 * Razor page at /apps for authorized users in the USER role under the AppsAndIntegrations policy.
 * It binds to the injected app integration view model, routes that view model's notifications to
 * an alert helper, and runs the command that loads the integrations once during initialization.
 * Disposing the page removes the notification handler before the base cleanup runs.
 */
using System;
using System.Windows.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Apps;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[Layout(typeof(DefaultLayout))]
[Route("/apps")]
[Authorize(Roles = "USER", Policy = "AppsAndIntegrations")]
public partial class Apps : NowComponent, IDisposable
{
    [Inject]
    private IAppIntegrationViewModel appIntegrationViewModel { get; set; } = null!;
    private AlertNotificationHelper notification = new();

    protected override void OnInitialized()
    {
        InitializeTracking("pages", new[] { "apps" });
        SetBindingContext(appIntegrationViewModel);

        // The handler is added here and removed in Dispose, so the view model's event does not
        // keep a reference to this page's helper after the page is disposed.
        appIntegrationViewModel.NotificationRaised += notification.NotificationRaisedHandler;

        GetApps();
    }

    public void Dispose()
    {
        appIntegrationViewModel.NotificationRaised -= notification.NotificationRaisedHandler;
        base.Dispose();
    }

    private void GetApps() =>
        ((ICommand)appIntegrationViewModel.GetAppIntegrationsCommand).Execute(null);
}
