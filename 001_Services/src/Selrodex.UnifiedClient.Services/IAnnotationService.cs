/*
 * Annotation sets holding items per user, plus the current color and thickness, with
 * AnnotationNotificationCode and property-change notifications. Items are addressed by set ID,
 * user ID and item Guid, and removal works per item, per user, or for a whole set.
 */
using System.ComponentModel;
using System.Drawing;
using Selrodex.UnifiedClient.Services.Models.Annotation;

namespace Selrodex.UnifiedClient.Services;

public interface IAnnotationService : IServiceBase<AnnotationNotificationCode>, INotifyPropertyChanged
{
    bool IsCallContainerReady { get; }

    string LocalUserId { get; }

    List<AnnotationSet> Sets { get; }

    Color Color { get; set; }

    int Thickness { get; set; }

    Task<AnnotationSet> CreateAnnotationSetAsync(AnnotationSetType type, string? providedId = null);

    Task RemoveAnnotationSetAsync(string setId);

    Task AddLocalAnnotationItemAsync(string setId, AnnotationItem annotationItem);

    /// <summary>
    /// Unlike the local variant, this one takes the owning user's ID explicitly.
    /// </summary>
    Task AddAnnotationItemAsync(string setId, string userId, AnnotationItem annotationItem);

    Task RemoveAnnotationItemAsync(string setId, string userId, Guid itemGuid);

    Task RemoveUserAnnotationsAsync(string setId, string userId);

    Task RemoveAllAnnotationsAsync(string setId);
}
