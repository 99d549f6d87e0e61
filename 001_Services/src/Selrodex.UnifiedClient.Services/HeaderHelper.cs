using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services;

/// <summary>Sets the headers of Graph requests.</summary>
public static class HeaderHelper
{
    /// <summary>Sets a header of the request, in place of any value it had.</summary>
    public static void Header(IBaseRequest request, string name, string value)
    {
        foreach (var old in request.Headers.Where(h => h.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList())
            request.Headers.Remove(old);
        request.Headers.Add(new HeaderOption(name, value));
    }
}
