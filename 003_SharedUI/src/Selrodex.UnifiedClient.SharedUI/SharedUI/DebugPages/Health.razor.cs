using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Health;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugPages;

/*
 * The Health debug page is used to track the current connectivity status of the web client overall,
 * the API hosting services that the client communicates with, and to expose
 * the overall connectivity details of each API endpoint by performing a run health check task,
 * this debug page will perform a full check of the web client connectivty as a whole.
 *
 * For each test that is run, the debug page will add it to a collection of results with a visual indicator
 * if it was a successful or unsuccessful query. When a test result is returned that was unhealthy, it will 
 * display the reason why that it was unable to obtain the details.
 */
[Authorize(Roles = "USER")]
[Route("/health")]
public partial class Health : NowComponent, IDisposable
{
    [Inject]
    IHealthViewModel healthViewModel { get; set; } = null!;
    bool gotHealth = false;

    protected override void OnInitialized()
    {
        InitializeTracking("debugPages", "health");
        SetBindingContext(this.healthViewModel);
    }



    public new void Dispose()
    {
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await healthViewModel.RunHealthCheckCommand.ExecuteAsync(null);
            gotHealth = true;
            StateHasChanged();
        }
    }





    public string GetIcon(HealthStatus status) => status == HealthStatus.Healthy
        ? "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zM9.29 16.29 5.7 12.7c-.39-.39-.39-1.02 0-1.41.39-.39 1.02-.39 1.41 0L10 14.17l6.88-6.88c.39-.39 1.02-.39 1.41 0 .39.39.39 1.02 0 1.41l-7.59 7.59c-.38.39-1.02.39-1.41 0z\"/>"
        : "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18.3 5.71c-.39-.39-1.02-.39-1.41 0L12 10.59 7.11 5.7c-.39-.39-1.02-.39-1.41 0-.39.39-.39 1.02 0 1.41L10.59 12 5.7 16.89c-.39.39-.39 1.02 0 1.41.39.39 1.02.39 1.41 0L12 13.41l4.89 4.89c.39.39 1.02.39 1.41 0 .39-.39.39-1.02 0-1.41L13.41 12l4.89-4.89c.38-.38.38-1.02 0-1.4z\"/>";
    public Color GetColor(HealthStatus status) => !gotHealth ? Color.Default : status == HealthStatus.Healthy ? Color.Success : Color.Error;
    public string GetHealth(HealthStatus status) 
    {
        if (gotHealth)
        {
            switch (status)
            {
                case HealthStatus.Healthy:
                    return Strings.Healthy;
                case HealthStatus.Unhealthy:
                    return Strings.Unhealthy;
                case HealthStatus.Degraded:
                    return Strings.Degraded;
            }
        }
        return Strings.Unknown;
    }
}
