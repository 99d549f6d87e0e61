namespace Selrodex.UnifiedClient.Services.Models
{
    public class Tenant
    {
        /// <summary>
        /// The Id for the tenant the user is associated with. 
        /// </summary>
        public required string Id { get; set; }

        /// <summary>
        /// Identifier for the tenant the user is associated with 
        /// </summary>
        public required string Identifier { get; set; }

        /// <summary>
        /// Name of the tenant (Used for organization)
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// Azure Tenant Id the user is associated with 
        /// </summary>
        public required string AzureTenantId { get; set; }

        /// <summary>
        /// Idp Incremental Scopes Space separated list of scopes 
        /// </summary>
        public required string DefaultIdpIncrementalScope { get; set; }

        public string[] DefaultIdpIncrementalScopes => DefaultIdpIncrementalScope.Split(' ');

        public string? BrandId { get; set; }

        public bool TeamsEnabled { get; set; }
    }
}
