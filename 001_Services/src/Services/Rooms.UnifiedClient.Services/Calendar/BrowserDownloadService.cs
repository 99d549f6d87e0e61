namespace Selrodex.UnifiedClient.Services;

using Models.JS;
using Microsoft.Extensions.Logging;

/// <summary>
/// BrowserDownload service to download files in the browser via JS
/// </summary>
/// <seealso cref="ServiceBase" />
/// <seealso cref="IBrowserDownloadService" />
public class BrowserDownloadService : ServiceBase<BrowserDownloadNotificationCode>, IBrowserDownloadService
{
    /// <summary>
    /// JS template initiated via <see cref="JSModuleHelper"/>
    /// </summary>
    private readonly IJSModuleHelper _jsModule;
    
    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserDownloadService" /> class.
    /// </summary>
    /// <param name="baseServices">The base services.</param>
    /// <param name="jsBrowserDownloadService">The js browser download service.</param>
    /// <param name="logger">The logger.</param>
    public BrowserDownloadService(IBaseServices baseServices, IJSModuleHelper jsBrowserDownloadService,
        ILogger<BrowserDownloadService> logger) : base(baseServices)
    {
        _jsModule = jsBrowserDownloadService;
        _jsModule.Initialize(this.GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/");
        _logger = logger;
    }

    /// <summary>
    /// Triggers the browser download.
    /// </summary>
    /// <param name="downloadUrl">The URL.</param>
    public async Task TriggerBrowserDownloadAsync(string downloadUrl)
    {
        if (string.IsNullOrWhiteSpace(downloadUrl))
        {
            return;
        }
        await _jsModule.InvokeVoidAsync("downloadFileFromUrl", downloadUrl);
    }
}
