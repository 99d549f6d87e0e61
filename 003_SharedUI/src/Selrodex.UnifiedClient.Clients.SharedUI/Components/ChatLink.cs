/*
 * Opens the viewer that fits a chat answer's source link and rewrites image links in rendered
 * Markdown. LaunchSourceAsync switches on the runtime type of the link's Source and opens a
 * MudBlazor dialog or the system browser. LaunchUrlAsync wraps a bare URL in an IdaSourceLinkDM
 * and sends it through the same switch. TransformUrl swaps a Markdown image URL for one from the
 * image service when the image is in a cached knowledge collection.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components.Chat;
using Selrodex.UnifiedClient.SharedUI.Components.Ida.Dialogs;
using Selrodex.UnifiedClient.SharedUI.Components.Image;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;
using Selrodex.UnifiedClient.ViewModels.Models;
using Markdig.Syntax.Inlines;
using Microsoft.Extensions.Logging;
using MudBlazor;
using System.Text;
using System.Text.Json;

namespace Selrodex.UnifiedClient.SharedUI.Components;

public class ChatLink : IChatLink
{
    private readonly IBrowser _browser;
    private readonly IDialogService _dialog;
    private readonly ILogger<ChatLink> _logger;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IImageService _imageService;

    public ChatLink(
        IBrowser browser, IDialogService dialog, IImageService imageService,
        IKnowledgeCollectionService knowledgeCollectionService, ILogger<ChatLink> logger)
    {
        _browser = browser;
        _dialog = dialog;
        _logger = logger;
        _imageService = imageService;
        _knowledgeCollectionService = knowledgeCollectionService;
    }

    /// <summary>
    /// A Source type that matches no case falls through the switch, so nothing opens and nothing is
    /// logged.
    /// </summary>
    public async Task LaunchSourceAsync(IdaSourceLinkDM source, bool isDocumentViewerEnabled)
    {
        switch (source.Source)
        {
            case IdaCallSourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {collectionId} {itemId}", nameof(IdaCallSourceDM), src.CollectionId, src.ItemId);
                // A call source passes its item id in the third argument and an empty fourth; the
                // call summary case below swaps these two positions.
                KnowledgeCollectionCallViewerDialog.Show(_dialog, src.CollectionId, src.ItemId, string.Empty);
                break;
            case IdaCallSummarySourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {collectionId} {itemId}", nameof(IdaCallSummarySourceDM), src.CollectionId, src.ItemId);
                KnowledgeCollectionCallViewerDialog.Show(_dialog, src.CollectionId, string.Empty, src.ItemId);
                break;
            case IdaChatSourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {chatThreadId} {dateTime}", nameof(IdaChatSourceDM), src.ChatThreadId, src.DateTime);
                ChatViewerDialog.Show(_dialog, src.ChatThreadId, src.DateTime);
                break;
            case IdaImageSourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {collectionId} {itemId}", nameof(IdaImageSourceDM), src.CollectionId, src.ItemId);
                await ImageViewerDialog.ShowAsync(_dialog, src.CollectionId, src.ItemId, false);
                break;
            case IdaCollectionSourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {collectionId}", nameof(IdaCollectionSourceDM), src.CollectionId);
                CollectionDialog.Show(_dialog, src.CollectionId);
                break;
            case IdaDocumentSourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {url} {isSharePoint}", nameof(IdaDocumentSourceDM), src.Url, src.IsSharePoint);
                // When the document viewer is off, every document source opens in the browser,
                // SharePoint or not.
                if (isDocumentViewerEnabled)
                {
                    // Without a SharePoint id the dialog gets only the URL, and the drive
                    // identifier argument stays empty.
                    if (!src.IsSharePoint || string.IsNullOrEmpty(src.Id))
                    {
                        DocumentDialog.Show(_dialog, src.Url, src.IsSharePoint, "", "", "", 0);
                    }
                    else
                    {
                        try
                        {
                            // The id loses its last character and is then base64-decoded to UTF-8
                            // text split on "::". If the decoded text is "x::d1::i7", the parts
                            // are x, d1 and i7.
                            var bytes = Convert.FromBase64String(src.Id.Remove(src.Id.Length - 1));
                            var parts = Encoding.UTF8.GetString(bytes).Split("::");
                            if (parts.Length >= 3)
                            {
                                // The first part is unused; the second and third become the drive
                                // id and the item id, which reach the dialog as one JSON string.
                                var driveIdentifier = new DriveIdentifier
                                {
                                    DriveId = parts[1],
                                    ItemId = parts[2]
                                };
                                var driveIdentifierString = JsonSerializer.Serialize(driveIdentifier);
                                DocumentDialog.Show(_dialog, src.Url, src.IsSharePoint, driveIdentifierString, "", "", 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad base64 id or any other failure while decoding is logged, and
                            // the dialog then opens with the URL only, as in the non-SharePoint
                            // case.
                            _logger.LogError(ex, "LaunchSourceAsync: {type} {url} {isSharePoint}: {message}", 
                                nameof(IdaDocumentSourceDM), src.Url, src.IsSharePoint, ex.Message);
                            DocumentDialog.Show(_dialog, src.Url, src.IsSharePoint, "", "", "", 0);
                        }
                    }
                }
                else
                {
                    await _browser.OpenAsync(src.Url);
                }
                break;
            case IdaUnknownSourceDM src:
                _logger.LogDebug("LaunchSourceAsync: {type} {url}", nameof(IdaUnknownSourceDM), src.Url);
                await _browser.OpenAsync(src.Url);
                break;
        }
    }

    /// <summary>
    /// A null or empty URL is ignored. Any other URL gets empty values for the link's other three
    /// fields, and its Source decides the branch taken in LaunchSourceAsync.
    /// </summary>
    public async Task LaunchUrlAsync(string url, bool isDocumentViewerEnabled)
    {
        if (!string.IsNullOrEmpty(url))
        {
            var idaSource = new IdaSourceLinkDM(url, "", "", "");
            await LaunchSourceAsync(idaSource, isDocumentViewerEnabled);
        }
    }

    /// <summary>
    /// Called for each Markdig link inline. The result is the URL to put in the rendered output.
    /// </summary>
    public string TransformUrl(LinkInline url)
    {
        var src = url.Url?.ToString() ?? string.Empty;
        // Non-image links and image links without a URL go back unchanged; a null Url reads as an
        // empty string.
        if (!url.IsImage || string.IsNullOrEmpty(src))
        {
            return src;
        }

        var idaSource = new IdaSourceLinkDM(src, "", "", "");
        if (idaSource.Source is IdaImageSourceDM image)
        {
            // The lookup uses only the cached collection. A missing collection, a null Images list
            // or no image whose Id equals ItemId all fall back to the original src.
            var imageItem = _knowledgeCollectionService.GetCachedKnowledgeCollection(image.CollectionId)?.Images?.Find(i => i.Id == image.ItemId);
            return imageItem == null ? src : _imageService.GetImage(imageItem.DriveId, imageItem.Id, "", false);
        }

        return src;
    }
}
