namespace Selrodex.UnifiedClient.Utility.Extensions;

/// <summary>Text helpers used for names, file names and links.</summary>
public static class StringUtility
{
    private static readonly char[] invalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
    private static readonly char[] invalidSharePointChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}', ' ' };

    /// <summary>The initials of a name: the first letters of its first and last words, in capitals.</summary>
    public static string Initials(this string? name)
    {
        var words = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                          .Where(w => char.IsLetterOrDigit(w[0]))
                                          .ToArray();
        return words.Length switch
        {
            0 => string.Empty,
            1 => char.ToUpperInvariant(words[0][0]).ToString(),
            _ => string.Concat(char.ToUpperInvariant(words[0][0]), char.ToUpperInvariant(words[^1][0]))
        };
    }

    /// <summary>Whether the text can be used as a file name on every platform.</summary>
    public static bool IsValidFileName(this string? fileName)
    {
        return !string.IsNullOrWhiteSpace(fileName) &&
               fileName.IndexOfAny(invalidFileNameChars) < 0 &&
               !fileName.Any(char.IsControl) &&
               !fileName.EndsWith('.') && !fileName.EndsWith(' ') &&
               fileName.Trim('.').Length > 0;
    }

    /// <summary>The name as SharePoint puts it in addresses: without spaces and the characters it does not allow.</summary>
    public static string SharePointSiteNameSafe(this string? name)
    {
        return string.Concat((name ?? string.Empty).Where(c => Array.IndexOf(invalidSharePointChars, c) < 0));
    }

    /// <summary>The value of a query parameter of a link (name matched in any case), or null when it has none.</summary>
    public static string? ParseQueryParamValueFromUrl(this string? url, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        var queryStart = url.IndexOf('?');
        if (queryStart < 0)
        {
            return null;
        }

        var query = url[(queryStart + 1)..];
        var fragmentStart = query.IndexOf('#');
        if (fragmentStart >= 0)
        {
            query = query[..fragmentStart];
        }

        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            if (string.Equals(Uri.UnescapeDataString(parts[0]), parameterName, StringComparison.OrdinalIgnoreCase))
            {
                return parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
        }

        return null;
    }
}
