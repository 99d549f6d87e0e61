/*
 * Notification codes a search service raises, split by source and by network versus generic
 * failure; document links and contacts have only generic codes.
 */
namespace Selrodex.UnifiedClient.Services.Models.Search
{
    public enum SearchServiceNotificationCode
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
}
