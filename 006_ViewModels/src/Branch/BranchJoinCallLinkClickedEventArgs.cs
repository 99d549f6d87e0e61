/*
 * Carries the query string taken from a Branch referring link to BranchJoinCallLinkClicked
 * subscribers.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels.Branch
{
    public class BranchJoinCallLinkClickedEventArgs : EventArgs
    {
        public string JoinParameters { get; }

        public BranchJoinCallLinkClickedEventArgs(string joinParameters)
        {
            JoinParameters = joinParameters;
        }
    }

}
