using Selrodex.UnifiedClient.Services.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Service to handle managing divisions.
/// </summary>
public interface IDivisionsService : IServiceBase, INotifyPropertyChanged
{
    /// <summary>
    /// Get the list of divisions.
    /// </summary>
    /// <returns>The list of divisions.</returns>
    public Task<List<Division>> GetDivisionsAsync();

    /// <summary>
    /// Create a division.
    /// </summary>
    /// <param name="request">The create division request.</param>
    /// <returns>The created division.</returns>
    public Task<Division> CreateDivisionAsync(DivisionRequest request);

    /// <summary>
    /// Update a division.
    /// </summary>
    /// <param name="request">The update division request.</param>
    /// <returns>The updated division.</returns>
    public Task<Division> UpdateDivisionAsync(string id, DivisionRequest request);

    /// <summary>
    /// Delete a division.
    /// </summary>
    /// <param name="id">The id of the division to delete.</param>
    /// <returns>True if the division was deleted, false otherwise.</returns>
    public Task<bool> DeleteDivisionAsync(string id);
}
