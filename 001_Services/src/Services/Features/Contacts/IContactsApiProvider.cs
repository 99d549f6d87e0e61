/*
 * Contract for querying contacts with a filter, returning one page of results and supporting
 * cancellation.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IContactsApiProvider
{
    Task<PagedContactResult> QueryContactsAsync(ContactsQueryFilter query, CancellationToken cancellationToken);
}
