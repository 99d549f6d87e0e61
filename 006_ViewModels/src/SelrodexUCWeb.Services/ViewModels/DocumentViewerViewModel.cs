/*
 * Holds the URLs a document viewer binds to and fills them from one of two sources: a SharePoint
 * link resolved through the Graph drive provider, or a blob storage link resolved through the
 * document source service. Each update command acts only when its input parses as an absolute URI
 * and silently does nothing otherwise. It raises IsBusy around the lookup, and it logs lookup
 * failures instead of rethrowing them. DriveId is set only by the SharePoint path and also gates
 * the browser download command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class DocumentViewerViewModel : ViewModelBase, KnowledgeCollection.IDocumentViewerViewModel
{
    private readonly IGraphDriveWebProvider _graphDriveWebProvider;
    private readonly ILogger<DocumentViewerViewModel> _logger;
    private readonly IIdaDocumentSourceService _idaDocumentSourceService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;

    [ObservableProperty]
    string _accessUrl = string.Empty;

    [ObservableProperty]
    string _viewerUrl = string.Empty;

    [ObservableProperty]
    string _driveId = string.Empty;

    public DocumentViewerViewModel(IGraphDriveWebProvider graphDriveWebProvider,
                                          IIdaDocumentSourceService idaDocumentSourceService,
                                          IKnowledgeCollectionService knowledgeCollectionService,
                                          IAppConfigurationService appConfigurationService,
                                          ILogger<DocumentViewerViewModel> logger)
    {
        _graphDriveWebProvider = graphDriveWebProvider;
        _idaDocumentSourceService = idaDocumentSourceService;
        _knowledgeCollectionService = knowledgeCollectionService;
        _appConfigurationService = appConfigurationService;
        _logger = logger;
    }

    //commands
    [RelayCommand]
    public void Reset()
    {
        ViewerUrl = string.Empty;
        AccessUrl = string.Empty;
        DriveId = string.Empty;
    }

    [RelayCommand]
    public async Task UpdateSharePointUrlAsync(KnowledgeCollection.UpdateSharePointUrlParams updateParams)
    {
        if (Uri.TryCreate(updateParams.Url, UriKind.Absolute, out var urlToGet))
        {
            IsBusy = true;
            // AccessUrl and DriveId are assigned before the lookup, so they hold the new values
            // even when the lookup throws and ViewerUrl keeps its previous value.
            AccessUrl = updateParams.Url;
            DriveId = updateParams.DriveId;
            try
            {
                // An empty DriveId resolves the document URL itself. Otherwise the drive id is
                // used, with the flag set to the negation of
                // UseOnlyDelegatedPermissionsForSharePointRead. The flag falls back to true when
                // the settings, the setting or its value is null, so a true setting gives false,
                // and false or missing gives true.
                ViewerUrl = string.IsNullOrEmpty(updateParams.DriveId)
                    ? await _graphDriveWebProvider.GetDownloadUrlFromSharepointDocumentUrl(urlToGet)
                    : await _graphDriveWebProvider.GetDownloadUrlFromDriveId(updateParams.DriveId
                                                                           , !_appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "InitializeAsync: Failed to Get Drive item url");
            }
            // IsBusy is cleared after the catch, so it drops back whether or not the lookup
            // succeeded.
            IsBusy = false;
        }
    }

    [RelayCommand]
    public async Task UpdateBlobStorageUrlAsync(string url)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var urlToGet))
        {
            IsBusy = true;
            try
            {
                ViewerUrl = await _idaDocumentSourceService.GetDocumentUrlAsync(urlToGet.ToString());
                // Here AccessUrl mirrors the resolved viewer URL rather than the input link, and
                // DriveId is left unchanged.
                AccessUrl = ViewerUrl;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "InitializeAsync: Failed to Get Drive item url");
            }
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanTriggerBrowserDownload))]
    public async Task TriggerBrowserDownloadAsync()
    {
        // Repeats the CanExecute guard, so a direct call with no drive id does nothing.
        if (!string.IsNullOrWhiteSpace(DriveId))
        {
            await _knowledgeCollectionService.TriggerSharePointKnowledgeItemBrowserDownloadAsync(DriveId);
        }
    }

    private bool CanTriggerBrowserDownload() => !string.IsNullOrWhiteSpace(DriveId);
}
