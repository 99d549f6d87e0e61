using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrodex.UnifiedClient.Services.Models.ApiClient
{
    /// <summary>
    /// API client
    /// </summary>
    public class ApiClient : CreateUpdateClientDto
    {
        public static ApiClient CreateLocal()
        {
            return new ApiClient
            {
                LocalId = Guid.NewGuid().ToString(),
                Name = string.Empty
            };
        }

        /// <summary>
        /// Unique ID of this client (assigned by API)
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Local ID of this client - assigned by builder app
        /// </summary>
        public string LocalId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Secrets associated with this client
        /// </summary>
        public List<ApiClientSecret> Secrets { get; set; } = new List<ApiClientSecret>();

        /// <summary>
        /// Last updated timestamp
        /// </summary>
        public DateTimeOffset LastUpdated { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Converts this API client to a CreateUpdateClietnDto (for updating via API)
        /// </summary>
        /// <returns></returns>
        public CreateUpdateClientDto ToDto()
        {
            return new CreateUpdateClientDto
            {
                AllowedGrantTypes = AllowedGrantTypes.Select(x => x),
                RedirectUris = RedirectUris,
                PostLogoutRedirectUris = PostLogoutRedirectUris,
                Description = Description,
                Name = Name,
                RequirePkce = RequirePkce,
            };
        }
    }

    /// <summary>
    /// API Client Secret
    /// </summary>
    public class ApiClientSecret
    {
        /// <summary>
        /// Unique ID of this secret
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Prefix for the secret (first 4 or so characters)
        /// </summary>
        public string SecretPrefix { get; set; } = string.Empty;

        /// <summary>
        /// The key for this secret - only set at once. If you lose it, you need to generate a new one.
        /// </summary>
        public string Secret { get; set; } = string.Empty;
    }
}
