/*
 * Decides whether the video tile uses the IOSSquishedVideoBugFix feature: it is on only when the
 * OS service reports iOS 17 or later and the app configuration enables that flag.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using System;
using Selrodex.UnifiedClient.Services.Models;
using System.Threading.Tasks;
using System.Text.Json;

namespace Selrodex.UnifiedClient.ViewModels;

public class VideoTileViewModel : ViewModelBase<VideoTileNotificationCodeDM>, IVideoTileViewModel
{
    /// <summary>
    /// Lowest iOS major version for which the configuration flag is consulted.
    /// </summary>
    private const int IOSSquishedVideoBugIOSMajorVersion = 17;

    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IOSInfoService _osInfoService;

    public VideoTileViewModel(IAppConfigurationService appConfigurationService, IOSInfoService osInfoService)
    {
        _appConfigurationService = appConfigurationService;
        _osInfoService = osInfoService;
    }

    public async Task<bool> GetIOSSquishedVideoBugFixFeatureEnabledAsync()
    {
        var iosSquishedVideoFixEnabled = _osInfoService.IsIOSVersionAtLeast(IOSSquishedVideoBugIOSMajorVersion);

        // The configuration is queried only after the version check passes; otherwise false is
        // returned without that call.
        if (iosSquishedVideoFixEnabled)
        {
            iosSquishedVideoFixEnabled = await _appConfigurationService.IsEnabledAsync("IOSSquishedVideoBugFix");
        }

        return iosSquishedVideoFixEnabled;
    }
}
