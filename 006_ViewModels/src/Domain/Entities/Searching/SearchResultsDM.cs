/*
 * Holds one page of search results and its paging counters as observable properties, and Clear
 * resets them all to zero or empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class SearchResultsDM<T> : ObservableObject
    where T : ISearchResultDM
{
    public void Clear()
    {
        PageSize = 0;
        TotalPages = 0;
        // This assigns a new collection through the generated property, so bindings receive an
        // Entries change notification.
        Entries = new();
        CurrentPage = 0;
    }

    [ObservableProperty]
    private ObservableCollection<T> entries = new();
    [ObservableProperty]
    private int pageSize;
    [ObservableProperty]
    private int totalPages;
    [ObservableProperty]
    private int currentPage;
}
