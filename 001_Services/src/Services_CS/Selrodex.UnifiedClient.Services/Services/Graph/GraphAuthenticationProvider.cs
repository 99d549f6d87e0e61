/*
 * Meets the Graph client's IAuthenticationProvider contract but leaves each request untouched,
 * returning an already completed task.
 */
using Microsoft.Graph;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services.Services.Graph
{
    public class GraphAuthenticationProvider : IAuthenticationProvider
    {
        public Task AuthenticateRequestAsync(System.Net.Http.HttpRequestMessage request)
        {

            return Task.CompletedTask;
        }
    }
}
