using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models.Contacts;

namespace Selrodex.UnifiedClient.Services;

public interface IContactsProvider : INotifyPropertyChanged
{
    int MaxBatchSize { get; }

    Task<Contact> LoadInfoForExternalIdAsync(string externalId, CancellationToken cancellationToken);

    Task<List<Contact>> LoadInfoForExternalIdsAsync(HashSet<string> externalIds, CancellationToken cancellationToken);

    Task<List<Contact>> SearchUsersAsync(string searchText, int pageSize, CancellationToken cancellationToken);

    /// <summary>
    /// Searches for users using the same searchText and pageSize as the last call to SearchUsersAsync.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<List<Contact>> SearchUsersNextPageAsync(CancellationToken cancellationToken);
}
