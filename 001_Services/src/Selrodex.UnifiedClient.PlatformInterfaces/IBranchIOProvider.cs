using Selrodex.UnifiedClient.PlatformInterfaces.Models.Branch;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Receives Branch deep links that opened the app.</summary>
public interface IBranchIOProvider
{
    event EventHandler<BranchLinkClickedEventArgs>? BranchLinkClicked;

    BranchSession? LastBranchLinkClick { get; }
}
