// Runs the Azure Fluid Relay local service (npm @fluidframework/azure-local-service, installed by the Services build) beside the backend.
using System.Diagnostics;

namespace Backend;

public sealed class FluidLocalService(IWebHostEnvironment environment, ILogger<FluidLocalService> logger) : IHostedService
{
    public const int Port = 7070;

    private Process? _process;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var folder = Path.GetFullPath(Path.Combine(environment.ContentRootPath, "..", "..", "001_Services", "fluid"));
        if (!Directory.Exists(Path.Combine(folder, "node_modules", "@fluidframework", "azure-local-service")))
        {
            logger.LogWarning("Fluid local service not installed in {Folder}: build 001_Services first", folder);
            return Task.CompletedTask;
        }
        var start = new ProcessStartInfo("node", "local-service.mjs")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.Environment["PORT"] = Port.ToString();
        _process = Process.Start(start);
        if (_process is null)
            return Task.CompletedTask;
        _process.OutputDataReceived += (_, e) => { if (e.Data is not null) logger.LogDebug("{Line}", e.Data); };
        _process.ErrorDataReceived += (_, e) => { if (e.Data is not null) logger.LogWarning("{Line}", e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        logger.LogInformation("Fluid local service started on http://127.0.0.1:{Port} (process {Id})", Port, _process.Id);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        var process = Interlocked.Exchange(ref _process, null);
        if (process is null)
            return Task.CompletedTask;
        using (process)
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit(TimeSpan.FromSeconds(5));
            }
        }
        return Task.CompletedTask;
    }
}
