/*
 * Lists the Power BI item kinds that can be embedded: reports or dashboards.
 */
using System.Net.Http;

namespace Selrodex.UnifiedClient.Services.Models.Analytics
{
    public enum PowerBIEmbeddableType
    {
        Report,
        Dashboard,
    }
}
