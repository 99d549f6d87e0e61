/*
 * Blazor component code-behind that takes a doc-link result as a parameter, defaulting to an empty
 * instance, and starts tracking under the search area when initialized.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search
{
    public partial class DocLinkSearchResults : NowComponent
    {
        [Parameter]
        public DoclinkResultDM Result { get; set; } = new DoclinkResultDM();
        protected override void OnInitialized()
        {
            InitializeTracking("search", "docLinkResults");
        }
    }
}
