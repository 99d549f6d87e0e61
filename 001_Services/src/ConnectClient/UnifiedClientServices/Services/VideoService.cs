/*
 * Turns a drive-item identifier into an embeddable video URL through IGraphVideoProvider, and
 * gives back an empty string for every kind of failure rather than null or a result object.
 */
using Selrodex.UnifiedClient.Services.Models.Graph;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public class VideoService : ServiceBase, IVideoService
{
    private readonly IGraphVideoProvider _graphVideoProvider;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ILogger<VideoService> _logger;

    public VideoService(
        IBaseServices baseServices,
        IGraphVideoProvider graphVideoProvider,
        IAppConfigurationService appConfigurationService,
        ILogger<VideoService> logger)
        : base(baseServices)
    {
        _graphVideoProvider = graphVideoProvider;
        _appConfigurationService = appConfigurationService;
        _logger = logger;
    }

    /// <summary>
    /// The fallback attempt is enabled when alwaysTryGuestAccess is true or the setting's effective
    /// value is explicitly false. With null settings the "== false" test is false, so only the
    /// parameter can enable it.
    /// </summary>
    public async Task<string> GetVideoEmbedUrlAsync(string driveId, bool alwaysTryGuestAccess = false)
    {
        var result = await _graphVideoProvider.GetVideoAsync(driveId,
            alwaysTryGuestAccess || _appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue == false);

        return result.IsSuccess && !string.IsNullOrWhiteSpace(result.VideoEmbedUrl) ? result.VideoEmbedUrl : string.Empty;
    }
}
