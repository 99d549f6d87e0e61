using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the contacts service.
    /// </summary>
    public class ContactsServiceSettings
    {
        /// <summary>
        /// Gets or initializes the page size used for user searches.
        /// </summary>
        public int UserSearchPageSize { get; init; } = 15;
    }
}
