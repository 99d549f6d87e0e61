/*
 * Wraps a SignalR hub connection so that starting and stopping become no-ops once it is disposed,
 * because disposal clears the reference.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Owns a SignalR hub connection built by the platform.</summary>
public class HubConnectionProxy : IAsyncDisposable
{
    public HubConnectionProxy(HubConnection hubConnection)
    {
        HubConnection = hubConnection;
    }

    public HubConnection? HubConnection { get; private set; }

    public Task StartAsync(CancellationToken cancellationToken = default) =>
        HubConnection?.StartAsync(cancellationToken) ?? Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken = default) =>
        HubConnection?.StopAsync(cancellationToken) ?? Task.CompletedTask;

    public async ValueTask DisposeAsync()
    {
        if (HubConnection != null)
        {
            await HubConnection.DisposeAsync();
            // With the reference cleared, later StartAsync and StopAsync calls return a completed
            // task, and a second DisposeAsync does nothing.
            HubConnection = null;
        }

        GC.SuppressFinalize(this);
    }
}
