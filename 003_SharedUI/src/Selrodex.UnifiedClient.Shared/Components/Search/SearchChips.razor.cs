/*
 * Blazor component code-behind for search chips that starts tracking on initialization and then
 * makes the injected search view model its binding context.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search
{
    public partial class SearchChips : NowComponent
    {
        [Inject]
        private ISearchViewModel searchViewModel { get; set; }

        protected override void OnInitialized()
        {
            InitializeTracking("search", "chips");
            SetBindingContext(searchViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
