/*
 * Renders a paged list of content search results, picking for each item either its thumbnail image
 * or a type icon. SelectedPage and SelectedPageChanged let a parent two-way bind the current page.
 */
using Selrodex.UnifiedClient.Utility.Helpers;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search;
public partial class ContentSearchResults : NowComponent
{
    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public SearchResultsDM<ContentSearchResultDM> Results { get; set; } = new SearchResultsDM<ContentSearchResultDM>();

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
        InitializeTracking("search", ["contentResults"]);
    }

    private string GetThumnail(ContentSearchResultDM item)
    {
        // A null Thumbnail makes the comparison false, so null and empty arrays both fall through
        // to the icon.
        if (item.Thumbnail?.Length > 0)
        {
            return Helpers.ImageByteArrayToDataUrl(item.Thumbnail);
        }
        else
        {
            // Exact, case-sensitive match; any other Type, including null, gets the files icon.
            string iconFileName = item.Type == "Audio" ? "icon_audio.svg" : "icon_files.svg";
            // Static asset path served by the SharedUI library under _content.
            return "_content/Selrodex.UnifiedClient.SharedUI/icons/" + iconFileName;
        }
    }
}
