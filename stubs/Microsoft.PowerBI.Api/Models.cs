// Stand-in for the Microsoft.PowerBI.Api package: the REST models for workspaces, reports, dashboards, profiles and embed tokens.
namespace Microsoft.PowerBI.Api.Models;

public class ODataList<T>
{
    public IList<T> Value { get; set; } = new List<T>();
}

public class ServicePrincipalProfile
{
    public Guid Id { get; set; }
    public string? DisplayName { get; set; }
}

public class ServicePrincipalProfiles : ODataList<ServicePrincipalProfile>;

public class Group
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
}

public class Groups : ODataList<Group>;

public class Report
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? EmbedUrl { get; set; }
    public string? DatasetId { get; set; }
}

public class Reports : ODataList<Report>;

public class Dashboard
{
    public Guid Id { get; set; }
    public string? DisplayName { get; set; }
    public string? EmbedUrl { get; set; }
}

public class Dashboards : ODataList<Dashboard>;

public class EffectiveIdentity
{
    public EffectiveIdentity(string username, IList<string>? datasets = null, IList<string>? roles = null)
    {
        Username = username;
        Datasets = datasets;
        Roles = roles;
    }

    public string Username { get; set; }
    public IList<string>? Datasets { get; set; }
    public IList<string>? Roles { get; set; }
}

public class GenerateTokenRequest
{
    /// <summary>
    /// The access level is a plain string here, while the library's constructor takes a
    /// TokenAccessLevel value and more optional arguments such as allowSaveAs.
    /// </summary>
    public GenerateTokenRequest(string? accessLevel = null, string? datasetId = null, IList<EffectiveIdentity>? identities = null)
    {
        AccessLevel = accessLevel;
        DatasetId = datasetId;
        Identities = identities;
    }

    public string? AccessLevel { get; set; }
    public string? DatasetId { get; set; }
    public IList<EffectiveIdentity>? Identities { get; set; }
}

public class EmbedToken
{
    public string Token { get; set; } = string.Empty;
    public Guid TokenId { get; set; }
    public DateTime Expiration { get; set; }
}
