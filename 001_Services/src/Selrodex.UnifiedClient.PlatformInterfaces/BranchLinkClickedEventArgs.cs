/*
 * Carries the Branch session to handlers of IBranchIOProvider.BranchLinkClicked; the session is
 * fixed at construction.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Models.Branch;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

public class BranchLinkClickedEventArgs : EventArgs
{
    public BranchLinkClickedEventArgs(BranchSession branchSession)
    {
        BranchSession = branchSession;
    }

    public BranchSession BranchSession { get; }
}
