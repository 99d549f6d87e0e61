namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of the search service's notification codes; members line up with SearchServiceNotificationCode.</summary>
public enum SearchServiceNotificationCodeDM
{
    WorkspaceNetworkError,
    WorkspaceGenericError,
    DriveNetworkError,
    DriveGenericError,
    OutlookNetworkError,
    OutlookGenericError,
    DocLinkGenericError,
    ContactGenericError,
    KnowledgeCollectionNetworkError,
    KnowledgeCollectionGenericError
}
