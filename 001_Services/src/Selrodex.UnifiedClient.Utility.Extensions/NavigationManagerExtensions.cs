using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.Utility.Extensions;

/// <summary>Tells which page the app shows.</summary>
public static class NavigationManagerExtensions
{
    /// <summary>Whether the current page is exactly <paramref name="page"/> (for example "/call").</summary>
    public static bool IsOnPage(this NavigationManager navigationManager, string page) =>
        string.Equals(CurrentPath(navigationManager.Uri, navigationManager.BaseUri), Normalize(page), StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether the current page is <paramref name="page"/> or one below it (for example "/chat/123" for "/chat").</summary>
    public static bool IsOnBasePage(this NavigationManager navigationManager, string page) =>
        navigationManager.Uri.IsOnBasePage(page, navigationManager.BaseUri);

    /// <summary>Whether the address <paramref name="uri"/> is <paramref name="page"/> of the app at <paramref name="baseUri"/> or one below it.</summary>
    public static bool IsOnBasePage(this string uri, string page, string baseUri)
    {
        var path = CurrentPath(uri, baseUri);
        var basePage = Normalize(page);
        return string.Equals(path, basePage, StringComparison.OrdinalIgnoreCase) ||
               path.StartsWith(basePage.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Whether the current page is the home page.</summary>
    public static bool IsOnHomePage(this NavigationManager navigationManager) => navigationManager.IsOnPage("/");

    private static string CurrentPath(string uri, string baseUri)
    {
        var relative = uri.StartsWith(baseUri, StringComparison.OrdinalIgnoreCase) ? uri[baseUri.Length..] : new Uri(uri).PathAndQuery.TrimStart('/');
        var end = relative.IndexOfAny(new[] { '?', '#' });
        return Normalize(end >= 0 ? relative[..end] : relative);
    }

    private static string Normalize(string page)
    {
        var trimmed = "/" + page.Trim().Trim('/');
        return trimmed;
    }
}
