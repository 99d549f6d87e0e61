/*
 * Lists the notification codes a knowledge collection view model can raise, mostly as success and
 * failure pairs for collection, item, category, tag and metadata operations.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels;

public enum KnowledgeCollectionNotificationCodeDM
{
    /// <summary>
    /// Values are implicit from 0 in declaration order, so CollectionStarted is the default and
    /// inserting a member shifts the number of every later one.
    /// </summary>
    CollectionStarted,

    AddedToCollection,

    AddToCollectionFailed,

    CollectionClosed,

    ErrorClosingCollection,

    CollectionDeleted,

    CollectionDeletedFailed,

    CollectionShared,

    CollectionSharedFailed,

    EndOfCallNotesUpdated,

    EndOfCallNotesUpdateFailed,

    ReportGenerationFailed,

    DeleteFromCollection,

    DeleteFromCollectionFailed,

    ItemUpdated,

    ItemUpdateFailed,

    ItemUpdateConflict,

    ItemDeleteFailed,

    ItemUploadFailed,

    ItemDownloadFailed,

    AddingNewCategoryValue,

    RemovingExistingCategoryValue,

    AddingNewTag,

    RemovingExistingTag,

    ManagedMetadataCategoryUpdated,

    ManagedMetadataTagsUpdated,

    UpdateManagedMetadataCategoryFailed,

    UpdateManagedMetadataTagsFailed,

    /// <summary>
    /// The FileLocked codes are separate from the plain failure codes, so a handler can treat a
    /// locked file differently.
    /// </summary>
    UpdateManagedMetadataCategoryFailedFileLocked,

    UpdateManagedMetadataTagsFailedFileLocked,
    PrivacySetSuccess,
}
