using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionManagedMetadataTagsViewModel
{
    /// <summary>
    /// Handle a <see cref="KnowledgeCollectionNotificationCode.ManagedMetadataTagsUpdated"/> notification: the saved tags of the current item replace the list.
    /// </summary>
    private void HandleManagedMetadataTagsUpdated(NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
    {
        if (args.Payload is KCItemResult kcItemResult && kcItemResult.Item?.Id == CurrentKnowledgeItemId && kcItemResult.ManagedMetadataTags is not null)
        {
            MetadataTags = [.. kcItemResult.ManagedMetadataTags.Select(tag => _mapper.Map<ManagedMetadataTagDM>(tag))];
        }
    }
}
