/*
 * Holds the fields for creating or updating an API client; strings and collections start empty
 * rather than null, while the nullable RequirePkce starts null so that unset stays distinct from
 * false.
 */
namespace Selrodex.UnifiedClient.Services.Models.ApiClient
{
    public class CreateUpdateClientDto
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public IEnumerable<ApiClientGrantType> AllowedGrantTypes { get; set; }  = Array.Empty<ApiClientGrantType>();

        public IEnumerable<string> RedirectUris { get; set; } = Array.Empty<string>();

        public IEnumerable<string> PostLogoutRedirectUris { get; set; } = Array.Empty<string>();

        public bool? RequirePkce { get; set; }
    }
}
