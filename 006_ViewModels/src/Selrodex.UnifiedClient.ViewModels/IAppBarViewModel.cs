/*
 * App bar state: guest status, active call and a knowledge collection id.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public interface IAppBarViewModel : IViewModelBase
{
    bool IsGuest { get; }
    bool IsCallActive { get; }
    string KnowledgeCollectionId { get; }
}
