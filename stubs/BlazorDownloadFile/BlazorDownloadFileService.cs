// Stand-in for the BlazorDownloadFile package: saves bytes as a file through the browser's download.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorDownloadFile;

public interface IBlazorDownloadFileService
{
    /// <summary>
    /// Returns a bare ValueTask here, while the package's DownloadFile returns a DownloadFileResult
    /// that reports success or error.
    /// </summary>
    ValueTask DownloadFile(string fileName, byte[] bytes, string contentType = "application/octet-stream");
}

internal sealed class BlazorDownloadFileService(IJSRuntime js) : IBlazorDownloadFileService
{
    public async ValueTask DownloadFile(string fileName, byte[] bytes, string contentType = "application/octet-stream")
    {
        await using var module = await js.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorDownloadFile/downloadfile.js");
        await module.InvokeVoidAsync("downloadFile", fileName, contentType, bytes);
    }
}

public static class BlazorDownloadFileServiceCollectionExtensions
{
    public static IServiceCollection AddBlazorDownloadFile(this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Scoped)
    {
        services.Add(new ServiceDescriptor(typeof(IBlazorDownloadFileService), typeof(BlazorDownloadFileService), lifetime));
        return services;
    }
}
