/*
 * Exposes one event raised when a branch join-call link is clicked.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels.Branch;

public interface IBranchIOViewModel
{
    event EventHandler<BranchJoinCallLinkClickedEventArgs> BranchJoinCallLinkClicked;
}
