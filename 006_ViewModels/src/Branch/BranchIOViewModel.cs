/*
 * Turns a Branch session's referring link into join-call parameters and raises
 * BranchJoinCallLinkClicked with them. Two service property-change callbacks drive it. A new
 * session stores the link's query string and tries to raise the event. A change to the feature
 * flag retries with the stored query, so the event fires only once both a link and the enabled
 * flag are present.
 */
using System;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using System.Web;


namespace Selrodex.UnifiedClient.ViewModels.Branch
{
    public class BranchIOViewModel : IBranchIOViewModel
    {
        private readonly IBranchIOService _branchIOService;

        public event EventHandler<BranchJoinCallLinkClickedEventArgs> BranchJoinCallLinkClicked;

        /// <summary>
        /// Query part of the last referring link that parsed. It is kept so a later flag change can
        /// still raise the event, and it stays empty until such a link arrives.
        /// </summary>
        private string _joinGroupQueryParameters = string.Empty;

        public BranchIOViewModel(IBranchIOService branchIOService)
        {
            _branchIOService = branchIOService;
            _branchIOService.RegisterPropertyChangedCallback(nameof(IBranchIOService.BranchFeatureEnabled), OnBranchJoinCallLinkClicked);
            _branchIOService.RegisterPropertyChangedCallback(nameof(IBranchIOService.BranchSession), HandleBranchSessionChanged);
        }

        private void HandleBranchSessionChanged()
        {
            if (_branchIOService.BranchSession != null &&
                !string.IsNullOrWhiteSpace(_branchIOService.BranchSession.ReferringLink))
            {
                try
                { 
                    // A link that fails to parse is caught below and leaves the previously stored
                    // parameters untouched.
                    var branchIOUri = new UriBuilder(_branchIOService.BranchSession.ReferringLink); 
                    _joinGroupQueryParameters = branchIOUri.Query;
                    OnBranchJoinCallLinkClicked();
                }
                catch (Exception ex) when (
                    ex is ArgumentNullException ||
                    ex is UriFormatException)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private void OnBranchJoinCallLinkClicked()
        {
            // A link with an empty query never raises the event, and no link does while the
            // feature is off.
            if (_branchIOService.BranchFeatureEnabled && !string.IsNullOrWhiteSpace(_joinGroupQueryParameters))
            {
                BranchJoinCallLinkClicked?.Invoke(this, new BranchJoinCallLinkClickedEventArgs(_joinGroupQueryParameters));
            }
        }

    }
}
