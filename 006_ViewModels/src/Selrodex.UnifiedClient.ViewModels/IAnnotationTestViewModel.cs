/*
 * Test view model raising AnnotationNotificationCodeDM notifications: it creates, selects and
 * removes sets by string id, checks and adds items given as a points string, and removes
 * annotations for everyone, for one user or by user and item Guid.
 */
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAnnotationTestViewModel : IViewModelBase<AnnotationNotificationCodeDM>
{
    bool IsCallContainerConnected { get; }
    List<AnnotationSetDM> Sets { get; }
    AnnotationSetDM Set { get; }
    Task CreateAnnotationSetAsync(string type, string userId);
    Task RemoveAnnotationSetAsync(string setid);
    Task SelectSetAsync(string setid);
    bool CanAddAnnotationItem(string annotationPoints);
    Task<bool> AddAnnotationItemAsync(string annotationPoints);
    Task RemoveAllAnnotationsAsync();
    Task RemoveUserAnnotationsAsync(string userId);
    Task RemoveAnnotationItemAsync(string userId, Guid itemGuid);
    string GetUsername(string userId);
}
