/*
 * Enumerations for knowledge collections: collection state, item kinds, thumbnail availability,
 * item operation results, collection service notification codes and managed metadata outcomes.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public enum KnowledgeCollectionState
{
    /// <summary>
    /// Open comes first, so an unset state reads as Open rather than Unknown.
    /// </summary>
    Open,
    Closed,
    Unknown
}

public enum KnowledgeItemType
{
    /// <summary>
    /// None is the zero default for an item whose type has not been set.
    /// </summary>
    None,
    Image,
    Video,
    Call,
    Chat,
    Contact,
    Search,
    Meeting,
    CallRecording,
    VideoRecording,
    File
}

public enum KnowledgeItemThumbnailState
{
    Unknown,
    Available,
    NotFound,
    AccessDenied
}

/// <summary>
/// Failure codes pair an operation with a cause: upload and delete have AccessDenied and
/// BadRequest, and update also has Conflict.
/// </summary>
public enum KCItemResultCode
{
    Unknown,
    Success,
    AlreadyExists,
    UploadErrorAccessDenied,
    UploadErrorBadRequest,
    UpdateErrorAccessDenied,
    UpdateErrorBadRequest,
    UpdateErrorConflict,
    DeleteErrorAccessDenied,
    DeleteErrorBadRequest,
    GenericError
}

public enum KnowledgeCollectionNotificationCode
{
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
    /// Separate codes for failures where the file is locked, alongside the plain failure codes.
    /// </summary>
    UpdateManagedMetadataCategoryFailedFileLocked,
    UpdateManagedMetadataTagsFailedFileLocked
}

public enum UpdateManagedMetadataResponseCode
{
    Unknown,
    Success,
    FileLocked
}

public enum ManagedMetadataAcceptedCategoryValueTypes
{
    Unknown,
    Single,
    Multi
}
