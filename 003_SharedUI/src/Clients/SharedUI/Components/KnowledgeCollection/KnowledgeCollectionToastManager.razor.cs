/*
 * Shows a toast for each notification that the injected knowledge-collection view model raises. It
 * turns a notification code and an optional payload into a localized message and a MudBlazor
 * severity. OnInitialized binds the component to the view model and subscribes the handler.
 * Dispose removes that same subscription before running the base cleanup. The handler sets the
 * snackbar position and variant on every call, picks the message with a switch over the code, and
 * adds a snackbar only when a message was chosen.
 */
using System;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
    public class KnowledgeCollectionToastManager : NowComponent, IDisposable
    {
        /// <summary>
        /// Source of the NotificationRaised events; the framework injects it before OnInitialized
        /// runs, which is why the property starts with a null-forgiving default.
        /// </summary>
        [Inject]
        private IKnowledgeCollectionToastManagerViewModel viewModel { get; set; } = null!;

        [Inject] 
        private ISnackbar collectionBar { get; set; } = null!;

        protected override void OnInitialized()
        {
            // Runs first during initialization, before the view model is bound and the handler is
            // subscribed.
            InitializeTracking("collection", "toastManager");

            SetBindingContext(viewModel);
            // Each initialization adds one subscription, and the single removal in Dispose
            // balances it.
            viewModel.NotificationRaised += HandleKnowledgeCollectionNotification;
        }

        public void Dispose()
        {
            // The handler is detached before base cleanup, so once disposal starts a later
            // NotificationRaised no longer calls into this component.
            viewModel.NotificationRaised -= HandleKnowledgeCollectionNotification;
            base.Dispose();
        }

        private void HandleKnowledgeCollectionNotification(NotificationArgs<KnowledgeCollectionNotificationCodeDM, object> args)
        {
            // These settings go on the injected snackbar service's configuration rather than on a
            // single toast, and they are written again for every notification.
            collectionBar.Configuration.PositionClass = "mud-snackbar-location-top-center";
            collectionBar.Configuration.SnackbarVariant = Variant.Filled;

            // The generic Item noun is kept unless the payload is a KCItemResultDM. Only the
            // formatted cases below use it. Example: a payload with ItemType Video sets item to
            // Strings.Video, so ItemUpdated formats ItemUpdatedSuccessfullyPartial with the video
            // noun.
            var item = Strings.Item;
            var message = string.Empty;
            // Success is the default; each failure case below overrides it with Error, and success
            // codes such as CollectionDeleted or CollectionShared leave it unchanged.
            var severity = Severity.Success;
            if (args.Payload is KCItemResultDM payload)
            {
                item = GetItemString(payload.ItemType);
            }

            // A code not listed here leaves message empty, so no toast is shown for it.
            switch (args.Code)
            {
                case KnowledgeCollectionNotificationCodeDM.CollectionClosed:
                    message = Strings.CollectionSharedAndClosed;
                    break;
                case KnowledgeCollectionNotificationCodeDM.CollectionDeleted:
                    message = Strings.CollectionDeleted;
                    break;
                case KnowledgeCollectionNotificationCodeDM.CollectionDeletedFailed:
                    message = Strings.CollectionNotDeleted;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.ItemUploadFailed:
                    // The upload failure text depends on the payload's result code. Without a
                    // KCItemResultDM payload, or for an unlisted result, the generic upload
                    // failure text is used. Both paths end with Error severity.
                    if (args.Payload is KCItemResultDM uploadResultDM)
                    {
                        switch (uploadResultDM.Result)
                        {
                            case KCItemResultCodeDM.UploadErrorAccessDenied:
                                message = Strings.CollectionItemUploadAccessDenied;
                                break;
                            case KCItemResultCodeDM.AlreadyExists:
                                // For AlreadyExists, the payload's FileName is inserted into the
                                // format string.
                                message = string.Format(Strings.CollectionItemUploadAlreadyExistsPartial, uploadResultDM.FileName);
                                break;
                            case KCItemResultCodeDM.UploadErrorBadRequest:
                                message = Strings.CollectionItemUploadBadRequest;
                                break;
                            default:
                                message = Strings.CollectionItemUploadFailed;
                                break;
                        }
                    }
                    else
                    {
                        message = Strings.CollectionItemUploadFailed;
                    }
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.ItemDeleteFailed:
                    // Delete failures work the same way as upload failures: separate texts for
                    // access denied and bad request, and the generic failure text for any other
                    // result or a missing payload.
                    if (args.Payload is KCItemResultDM itemResultDM)
                    {
                        switch (itemResultDM.Result)
                        {
                            case KCItemResultCodeDM.DeleteErrorAccessDenied:
                                message = Strings.AccessDeniedDeletingItemFromSharePoint;
                                break;
                            case KCItemResultCodeDM.DeleteErrorBadRequest:
                                message = Strings.ProblemDeletingItemFromSharePoint;
                                break;
                            default:
                                message = Strings.DeletingItemFromSharePointFailed;
                                break;
                        }
                    }
                    else
                    {
                        message = Strings.DeletingItemFromSharePointFailed;
                    }
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.AddToCollectionFailed:
                    message = string.Format(Strings.CollectionAddingItemFailed, item);
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.DeleteFromCollectionFailed:
                    message = string.Format(Strings.ProblemDeletingCollectionItem, item);
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.CollectionShared:
                    message = Strings.CollectionShared;
                    break;
                case KnowledgeCollectionNotificationCodeDM.CollectionSharedFailed:
                    message = Strings.CollectionNotShared;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.EndOfCallNotesUpdateFailed:
                    message = Strings.EndOfCallNotesNotUpdated;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.ReportGenerationFailed:
                    message = Strings.ReportGenerationFailed;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.DeleteFromCollection:
                    message = Strings.ItemDeletedFromCollection;
                    break;
                case KnowledgeCollectionNotificationCodeDM.ItemUpdated:
                    message = string.Format(Strings.ItemUpdatedSuccessfullyPartial, item);
                    break;
                case KnowledgeCollectionNotificationCodeDM.ItemUpdateFailed:
                    message = string.Format(Strings.FailedToUpdateItemPartial, item);
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.ItemUpdateConflict:
                    // The conflict and download messages lowercase the item noun, for example the
                    // Image string in lower case. The update messages above insert it unchanged.
                    message = string.Format(Strings.ItemAlreadyExistsWithNamePartial, item.ToLower());
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.ItemDownloadFailed:
                    message = string.Format(Strings.FailedToDownloadItemPartial, item.ToLower());
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.UpdateManagedMetadataCategoryFailed:
                    message = Strings.FailedToUpdateCategory;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.UpdateManagedMetadataTagsFailed:
                    message = Strings.FailedToUpdateTags;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.UpdateManagedMetadataCategoryFailedFileLocked:
                    // The file-locked variants prefer the notification's own Message when it is
                    // non-empty. Otherwise they fall back to the same generic text as the plain
                    // failure case.
                    message = !string.IsNullOrEmpty(args.Message) ? args.Message : Strings.FailedToUpdateCategory;
                    severity = Severity.Error;
                    break;
                case KnowledgeCollectionNotificationCodeDM.UpdateManagedMetadataTagsFailedFileLocked:
                    message = !string.IsNullOrEmpty(args.Message) ? args.Message : Strings.FailedToUpdateTags;
                    severity = Severity.Error;
                    break;
            }
            // An empty message, whether from an unhandled code or an empty resource string,
            // produces no toast.
            if (!string.IsNullOrEmpty(message))
            {
                collectionBar.Add(message, severity);
            }
        }

        /// <summary>
        /// Maps an item type to its localized noun. Any type not listed here returns Strings.Item,
        /// the same noun the handler uses when there is no item payload.
        /// </summary>
        private static string GetItemString(KnowledgeItemTypeDM itemType)
        {
            var item = Strings.Item;
            switch (itemType)
            {
                case KnowledgeItemTypeDM.Image:
                    item = Strings.Image;
                    break;
                case KnowledgeItemTypeDM.Video:
                    item = Strings.Video;
                    break;
                case KnowledgeItemTypeDM.Call:
                    item = Strings.Call;
                    break;
                case KnowledgeItemTypeDM.Chat:
                    item = Strings.Chat;
                    break;
                case KnowledgeItemTypeDM.Contact:
                    item = Strings.Contact;
                    break;
                case KnowledgeItemTypeDM.Search:
                    item = Strings.Search;
                    break;
                case KnowledgeItemTypeDM.Meeting:
                    item = Strings.Meeting;
                    break;
                case KnowledgeItemTypeDM.File:
                    item = Strings.File;
                    break;
            }

            return item;
        }
    }
}
