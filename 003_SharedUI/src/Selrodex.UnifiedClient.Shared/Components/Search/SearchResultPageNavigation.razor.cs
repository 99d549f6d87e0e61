/*
 * Pager logic for search results. The parent supplies SelectedPage and TotalPages. Each handler
 * checks a first-page or last-page guard, updates SelectedPage locally, then raises
 * SelectedPageChanged with the new number, which matches the parameter pair used for two-way
 * binding.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search
{
    public partial class SearchResultPageNavigation
    {
        [Parameter]
        public bool IsBusy { get; set; }

        [Parameter]
        public int SelectedPage { get; set; }


        [Parameter]
        public EventCallback<int> SelectedPageChanged { get; set; }

        [Parameter]
        public int TotalPages { get; set; }


        protected override void OnInitialized()
        {
            InitializeTracking("search", "resultsPageNavigation");
        }

        /// <summary>
        /// Skips the event when the chosen page is already the selected one.
        /// </summary>
        private void PageChanged(int i)
        {
            if (SelectedPage != i)
            {
                SelectedPage = i;
                SelectedPageChanged.InvokeAsync(i);
            }
        }

        private bool IsFirstPage()
        {
            // Also treats 0 or below as the first page, so First and Previous do nothing there.
            return SelectedPage <= 1;
        }

        private bool IsLastPage()
        {
            // Only exact equality counts here: on page 5 of 5, Next does nothing.
            return SelectedPage == TotalPages;
        }

        private void OnFirstButtonClicked()
        {
            if (!IsFirstPage())
            {
                SelectedPage = 1;
                SelectedPageChanged.InvokeAsync(SelectedPage);
            }
        }

        private void OnPrevButtonClicked()
        {
            if (!IsFirstPage())
            {
                SelectedPage--;
                SelectedPageChanged.InvokeAsync(SelectedPage);
            }
        }

        private void OnNextButtonClicked()
        {
            if (!IsLastPage())
            {
                SelectedPage++;
                SelectedPageChanged.InvokeAsync(SelectedPage);
            }
        }
    }
}
