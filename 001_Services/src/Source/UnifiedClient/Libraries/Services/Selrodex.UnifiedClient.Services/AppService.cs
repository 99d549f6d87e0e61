/*
 * Splits a navigation path at its first '?' into a route and a parsed query string. Both are kept
 * as observable properties, and AuthService reads the query when it builds login values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Specialized;
using System.Web;

namespace Selrodex.UnifiedClient.Services;

public partial class AppService : ServiceBase, IAppService
{
    [ObservableProperty]
    private string path = string.Empty;

    [ObservableProperty]
    private NameValueCollection? query;

    public AppService(IBaseServices baseServices)
        : base(baseServices)
    {
    }

    public void ConfigureNavigationState(string navPath)
    {
        // Only the first '?' splits: "call?meetingid=7&a=b" gives Path "call" and a Query holding
        // meetingid=7 and a=b.
        var idx = navPath.IndexOf('?');

        if (idx > -1)
        {
            Path = navPath[0..idx];

            Query = HttpUtility.ParseQueryString(navPath[(idx + 1)..]);
        }
        else
        {
            Path = navPath;
        }
    }
}
