/*
 * Pairs a set of API clients with a separate total count, both defaulting to empty.
 */
namespace Selrodex.UnifiedClient.Services.Models.ApiClient
{
    public class ApiClientList
    {
        public int TotalCount { get; set; }
        public IEnumerable<ApiClient> Clients { get; set; } = Array.Empty<ApiClient>();
    }
}
