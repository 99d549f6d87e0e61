/*
 * Holds the display state for one knowledge item thumbnail and keeps it current as the knowledge
 * collection service reports changes. SetKnowledgeCollectionItem looks the item up in the
 * service's cached collections and fills the observable properties. When data is missing, it asks
 * the service for a thumbnail or file info, and the event handlers apply the replies. Those
 * handlers act only on replies whose id matches the item currently shown. The constructor
 * subscribes to three service events and Dispose detaches them, so Dispose must be called to
 * release this instance from the service. Delete and rename permission checks combine the loaded
 * write permission with the signed-in user's role or authorship.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class KnowledgeCollectionThumbnailViewModel : ViewModelBase<KnowledgeCollectionNotificationCodeDM>, IKnowledgeCollectionThumbnailViewModel
    {
        #region Fields

        private readonly IKnowledgeCollectionService _knowledgeCollectionService;
        private readonly IAuthService _authService;
        private readonly ISpotlightImageService _spotlightImageService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Mapped thumbnail of the currently loaded item. Its KnowledgeItemId is the filter every
        /// event handler uses, and it stays null until an item with a thumbnail has been mapped.
        /// </summary>
        private KnowledgeItemThumbnailDM? _knowledgeItemThumbnailDM;
        /// <summary>
        /// Guards Dispose so a second call does not run the unsubscribe step again.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region Observable Properties

        /// <summary>
        /// The CommunityToolkit source generator turns each of these fields into a public property
        /// that raises change notifications.
        /// </summary>
        [ObservableProperty] private string _thumbnailUrl = string.Empty;
        [ObservableProperty] private string _fullUrl = string.Empty;
        [ObservableProperty] private string _driveId = string.Empty;
        [ObservableProperty] private string _fileContentType = string.Empty;
        [ObservableProperty] private string _fileName = string.Empty;
        [ObservableProperty] private KnowledgeItemTypeDM _itemType;
        [ObservableProperty] private bool _canRead;
        [ObservableProperty] private bool _canWrite;
        [ObservableProperty] private KnowledgeItemThumbnailStateDM _thumbnailState;
        #endregion

        #region Constructors

        public KnowledgeCollectionThumbnailViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAuthService authService, ISpotlightImageService spotlightImageService, IMapper mapper)
        {
            _knowledgeCollectionService = knowledgeCollectionService;
            _authService = authService;
            _spotlightImageService = spotlightImageService;
            _mapper = mapper;

            // The service's events keep a reference to this instance through these handlers until
            // Dispose removes them.
            _knowledgeCollectionService.KnowledgeItemThumbnailUpdated += HandleKnowledgeItemThumbnailUpdated;
            _knowledgeCollectionService.KnowledgeItemFileInfoUpdated += HandleKnowledgeItemFileInfoUpdated; ;
            _knowledgeCollectionService.NotificationRaised += KnowledgeCollectionService_NotificationRaised;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Handlers are detached only on the disposing path; either path marks the instance
        /// disposed, so later calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                _knowledgeCollectionService.KnowledgeItemThumbnailUpdated -= HandleKnowledgeItemThumbnailUpdated;
                _knowledgeCollectionService.KnowledgeItemFileInfoUpdated -= HandleKnowledgeItemFileInfoUpdated; ;
                _knowledgeCollectionService.NotificationRaised -= KnowledgeCollectionService_NotificationRaised;
            }

            disposed = true;
        }
        #endregion

        #region Commands

        /// <summary>
        ///     Sets the knowledge collection item.
        /// </summary>
        /// <param name="thumbnailItem">The thumbnail item.</param>
        [RelayCommand]
        protected void SetKnowledgeCollectionItem(ThumbnailItem thumbnailItem)
        {
            // Display state is cleared only when the requested item differs from the loaded one.
            // The first call always resets, because a null thumbnail compares unequal to any item
            // id.
            if (_knowledgeItemThumbnailDM?.KnowledgeItemId != thumbnailItem.ItemId)
                Reset();

            // If no cached collection has this id, nothing below runs and the properties keep
            // their current values.
            var knowledgeCollection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == thumbnailItem.CollectionId);
            if (knowledgeCollection != null)
            {
                // A collection with no items shows a placeholder image, chosen by the requested
                // placeholder type, instead of a thumbnail.
                if (knowledgeCollection.SharePointItems.Count > 0)
                {
                    var item = knowledgeCollection.SharePointItems.Find(i => i.Id == thumbnailItem.ItemId);
                    if (item != null)
                    {
                        ItemType = _mapper.Map<KnowledgeItemTypeDM>(item.ItemType);
                        // The mapped thumbnail may be null. In that case only the type, URLs and
                        // permissions are set, and neither a thumbnail nor file info is requested.
                        _knowledgeItemThumbnailDM = _mapper.Map<KnowledgeItemThumbnailDM>(item.Thumbnail);
                        FullUrl = item.Url;
                        DriveId = item.DriveId;

                        CanRead = item.CanReadFile;
                        CanWrite = item.CanWriteFile;

                        if (_knowledgeItemThumbnailDM != null)
                        {
                            // File items show an icon rather than a thumbnail. The content type
                            // and name are stored, and the icon is chosen later in
                            // HandleKnowledgeItemFileInfoUpdated once the requested file info
                            // arrives.
                            if (ItemType == KnowledgeItemTypeDM.File && item is FileKnowledgeItem fileKnowledgeItem)
                            {
                                FileContentType = fileKnowledgeItem.ContentType;
                                FileName = fileKnowledgeItem.Name;

                                _knowledgeCollectionService.RequestFileInfo(item);
                            }
                            else
                            {
                                ThumbnailState = _knowledgeItemThumbnailDM.State;

                                // An available thumbnail with a usable URL is shown at once. Any
                                // other state or a blank URL triggers a request whose result comes
                                // back through HandleKnowledgeItemThumbnailUpdated.
                                if (_knowledgeItemThumbnailDM.State == KnowledgeItemThumbnailStateDM.Available && !string.IsNullOrWhiteSpace(_knowledgeItemThumbnailDM.ThumbnailUrl))
                                    ThumbnailUrl = _knowledgeItemThumbnailDM.ThumbnailUrl;
                                else
                                    _knowledgeCollectionService.RequestThumbnail(item);
                            }
                        }
                    }
                }
                else
                    ThumbnailUrl = GetPlaceholder(thumbnailItem.PlaceholderType);
            }
        }

        /// <summary>
        /// The command is enabled according to CanTriggerBrowserDownload and passes the DriveId of
        /// the currently loaded item to the service.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanTriggerBrowserDownload))]
        public async Task TriggerKnowledgeItemBrowserDownloadAsync()
        {
            await _knowledgeCollectionService.TriggerSharePointKnowledgeItemBrowserDownloadAsync(DriveId);
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        ///     Determines whether item can be deleted.
        /// </summary>
        /// <param name="collectionId">The collection identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>
        ///   <c>true</c> if [can delete item] [the specified collection identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool CanDeleteItem(string collectionId, string itemId)
        {
            // User cannot manage unless they have file write permission.
            if (!CanWrite || string.IsNullOrWhiteSpace(collectionId) || string.IsNullOrWhiteSpace(itemId) || string.IsNullOrWhiteSpace(_authService.User?.UserId) || _spotlightImageService.IsImageBeingSpotlighted(collectionId, itemId))
                return false;

            // user is an admin
            if (_authService.User.IsTenantAdministrator)
                return true;

            // Past the admin check, a user may manage the item only as its author. A missing
            // collection, a missing item or a blank AuthorId leaves this false. For example, a
            // user "u1" with AuthorId "u1" gets true, while a user "u1" with AuthorId "u2" gets
            // false.
            bool result = false;

            // check to see if user is the author
            var knowledgeCollection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == collectionId);
            if (knowledgeCollection != null)
            {
                // Authorship is looked up in the collection's Items list by id.
                var knowledgeItem = knowledgeCollection.Items.Find(i => i.Id == itemId);
                if (knowledgeItem != null && !string.IsNullOrWhiteSpace(knowledgeItem.AuthorId))
                    result = knowledgeItem.AuthorId == _authService.User.UserId;
            }

            return result;
        }

        /// <summary>
        ///     Determines whether item can be renamed.
        /// </summary>
        /// <param name="collectionId">The collection ID.</param>
        /// <param name="itemId">The item id.</param>
        /// <returns>
        ///   <c>true</c> if [can rename item] [the specified collection ID]; otherwise, <c>false</c>.
        /// </returns>
        public bool CanRenameItem(string collectionId, string itemId)
        {
            // Renaming follows exactly the same rules as deleting, including the write-permission,
            // spotlight and authorship checks.
            return CanDeleteItem(collectionId, itemId);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Gets the placeholder.
        /// </summary>
        /// <param name="thumbnailPlaceholderType">Type of the thumbnail placeholder.</param>
        /// <returns>
        ///     System.String.
        /// </returns>
        private static string GetPlaceholder(ThumbnailPlaceholderType thumbnailPlaceholderType)
        {
            // The variant number goes straight into the file name. For example, Square with
            // variant 2 gives ".../squares/Variant2.png", and every other placeholder type uses
            // the rectangles folder.
            int variant = ThumbnailManager.GetThumbnailPlaceholderVariant(thumbnailPlaceholderType);
            
            return $"_content/Selrodex.UnifiedClient.SharedUI/images/thumbnailplaceholders/{((thumbnailPlaceholderType == ThumbnailPlaceholderType.Square) ? "squares" : "rectangles")}/Variant{variant}.png";
        }

        /// <summary>
        ///     Retrieves the file image URL.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>
        ///     System.String.
        /// </returns>
        private static string GetFileImageUrl(string contentType)
        {
            // Matching is exact and case-sensitive. Any other value, including null or empty,
            // falls to the generic text document icon, and the older presentation and
            // word-processing types share icons with their newer formats.
            switch (contentType)
            {
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    return "_content/Selrodex.UnifiedClient.SharedUI/images/Excel.svg";
                case "application/pdf":
                    return "_content/Selrodex.UnifiedClient.SharedUI/images/Pdf.svg";
                case "application/vnd.ms-powerpoint":
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                case "application/vnd.openxmlformats-officedocument.presentationml.slideshow":
                    return "_content/Selrodex.UnifiedClient.SharedUI/images/Powerpoint.svg";
                case "application/msword":
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    return "_content/Selrodex.UnifiedClient.SharedUI/images/Word.svg";
                default:
                    return "_content/Selrodex.UnifiedClient.SharedUI/images/TextDocument.svg";
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        ///     Handles the knowledge item thumbnail updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ISharePointKnowledgeItem" /> instance containing the event data.</param>
        private void HandleKnowledgeItemThumbnailUpdated(object? sender, ISharePointKnowledgeItem e)
        {
            // The service raises this event for every item, so only updates for the item currently
            // shown are applied.
            if (_knowledgeItemThumbnailDM?.KnowledgeItemId == e.Id)
            {
                _knowledgeItemThumbnailDM = _mapper.Map<KnowledgeItemThumbnailDM>(e.Thumbnail);

                if (_knowledgeItemThumbnailDM != null)
                {
                    ThumbnailState = _knowledgeItemThumbnailDM.State;

                    // The URLs change only when the new state is Available. Other states update
                    // ThumbnailState but keep the previous image. Permissions below are refreshed
                    // even when the mapped thumbnail is null.
                    if (_knowledgeItemThumbnailDM.State == KnowledgeItemThumbnailStateDM.Available)
                    {
                        ThumbnailUrl = _knowledgeItemThumbnailDM.ThumbnailUrl;
                        FullUrl = e.Url;
                    }
                }
                CanRead = e.CanReadFile;
                CanWrite = e.CanWriteFile;
            }
        }

        private void HandleKnowledgeItemFileInfoUpdated(object? sender, ISharePointKnowledgeItem e)
        {
            // This applies only to file items that match the loaded item. The state is forced to
            // Available, and the icon comes from the content type stored in
            // SetKnowledgeCollectionItem, so "application/pdf" yields the PDF icon.
            if (_knowledgeItemThumbnailDM?.KnowledgeItemId == e.Id && ItemType == KnowledgeItemTypeDM.File)
            {
                CanRead = e.CanReadFile;
                CanWrite = e.CanWriteFile;
                ThumbnailState = KnowledgeItemThumbnailStateDM.Available;
                ThumbnailUrl = GetFileImageUrl(FileContentType);
            }
        }

        /// <summary>
        ///     Knowledge collection service notification raised.
        /// </summary>
        /// <param name="args">Notification arguments.</param>
        private void KnowledgeCollectionService_NotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            // The busy flag is cleared only for the three delete-related outcomes while busy; all
            // other codes are ignored.
            if (IsBusy)
            {
                var code = _mapper.Map<KnowledgeCollectionNotificationCodeDM>(args.Code);
                if (code == KnowledgeCollectionNotificationCodeDM.ItemDeleteFailed || code == KnowledgeCollectionNotificationCodeDM.DeleteFromCollection || code == KnowledgeCollectionNotificationCodeDM.DeleteFromCollectionFailed)
                    IsBusy = false;
            }
        }

        /// <summary>
        ///     Resets this instance.
        /// </summary>
        private void Reset()
        {
            // This clears the URLs, the thumbnail state and both permissions, so nothing from the
            // previous item stays on screen or grants access before the new item's data is set.
            ThumbnailUrl = string.Empty;
            FullUrl = string.Empty;
            ThumbnailState = KnowledgeItemThumbnailStateDM.Unknown;

            CanRead = false;
            CanWrite = false;
        }

        /// <summary>
        /// Determines whether this instance can trigger a sharepoint browser download.
        /// </summary>
        private bool CanTriggerBrowserDownload()
        {
            // Download is allowed only for image, call recording, video recording and file items
            // that have a nonblank DriveId and read permission. For example, a File item with
            // DriveId "d1" and CanRead false is disabled.
            return ((ItemType == KnowledgeItemTypeDM.Image || ItemType == KnowledgeItemTypeDM.CallRecording || ItemType == KnowledgeItemTypeDM.VideoRecording || ItemType == KnowledgeItemTypeDM.File) &&
                        !string.IsNullOrWhiteSpace(DriveId) && CanRead);
        }

        #endregion
    }
}
