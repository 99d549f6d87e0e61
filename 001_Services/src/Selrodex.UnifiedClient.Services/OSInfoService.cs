using Selrodex.UnifiedClient.Services.Models.JS;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class OSInfoService : ServiceBase<OSInfoNotificationCode>, IOSInfoService
{
    private readonly IJSModuleHelper _jsOSInfoService;
    private readonly ILogger _logger;

    private bool _isMacOS;
    private bool _isIOS;
    private bool _isAndroid;
    private bool _isWindows;
    private bool _isPwa;
    private Version _iosVersion;

    public OSInfoService(IBaseServices baseServices, IJSModuleHelper jsOSInfoService, ILogger<OSInfoService> logger)
        : base(baseServices)
    {
        _jsOSInfoService = jsOSInfoService;
        _jsOSInfoService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/", 5);
        _logger = logger;

        // Start the initialization
        Initialization = InitializeAsync();
    }

    public bool IsMacOS => _isMacOS;

    public bool IsIOS => _isIOS;

    public bool IsIOSorMacOS => _isMacOS || _isIOS;

    public bool IsAndroid => _isAndroid;

    public bool IsWindows => _isWindows;

    public bool IsBrowserMacOS => OperatingSystem.IsBrowser() && _isMacOS;

    public bool IsBrowserIOS => OperatingSystem.IsBrowser() && _isIOS;

    public bool IsBrowserAndroid => OperatingSystem.IsBrowser() && _isAndroid;

    public bool IsBrowserWindows => OperatingSystem.IsBrowser() && _isWindows;

    public bool IsMauiMacOS => OperatingSystem.IsMacOS();

    public bool IsMauiIOS => OperatingSystem.IsIOS();

    public bool IsMauiAndroid => OperatingSystem.IsAndroid();

    public bool IsMauiWindows => OperatingSystem.IsWindows();

    public bool IsPwa => OperatingSystem.IsBrowser() && _isPwa;

    public bool IsIOSVersionAtLeast(int major)
    {
        // This might return false if we can't determine the version on a browser
        return _iosVersion?.Major >= major;
    }

    private async Task InitializeAsync()
    {
        // Start the getters - only call JS if we're in a browser
        if (OperatingSystem.IsBrowser())
        {
            _isMacOS = await _jsOSInfoService.InvokeAsync<bool>("isMacOS");
            _isIOS = await _jsOSInfoService.InvokeAsync<bool>("isIOS");
            _isAndroid = await _jsOSInfoService.InvokeAsync<bool>("isAndroid");
            _isWindows = await _jsOSInfoService.InvokeAsync<bool>("isWindows");
            _isPwa = await _jsOSInfoService.InvokeAsync<bool>("isPwa");
        }
        else
        {
            _isMacOS = OperatingSystem.IsMacOS();
            _isIOS = OperatingSystem.IsIOS();
            _isAndroid = OperatingSystem.IsAndroid();
            _isWindows = OperatingSystem.IsWindows();
        }

        // Get the iOS version
        _iosVersion = await GetIOSVersionAsync();

        // Log the results
        _logger.LogInformation($@"OSInfo: {IsMacOS} {IsIOS} {IsIOSorMacOS} {IsAndroid} {IsWindows}
        {IsBrowserMacOS} {IsBrowserIOS} {IsBrowserAndroid} {IsBrowserWindows} {IsPwa}
        {IsMauiMacOS} {IsMauiIOS} {IsMauiAndroid} {IsMauiWindows}");
    }

    private async Task<Version> GetIOSVersionAsync()
    {
        if (_iosVersion != null)
        {
            return _iosVersion;
        }

        Version iosVersion = null;

        // Only call JS if we're in a browser
        if (OperatingSystem.IsBrowser())
        {
            // This will fail if we're launched as PWA as the user agent is altered
            // For some reason this Turned it to Mac even if it was launched as PWA
            // It falls back as Mac which is format that can't be parsed by new Version()
            try
            {
                var iosVersionStr = await _jsOSInfoService.InvokeAsync<string>("getIOSVersion");

                if (!string.IsNullOrWhiteSpace(iosVersionStr))
                {
                    iosVersion = new Version(iosVersionStr);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(GetIOSVersionAsync)}");
            }
        }
        // We can get this easier from MAUI
        else if (OperatingSystem.IsIOS())
        {
            iosVersion = Environment.OSVersion.Version;
        }

        return iosVersion;
    }
}
