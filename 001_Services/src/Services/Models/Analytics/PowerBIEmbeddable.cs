using Microsoft.PowerBI.Api.Models;

namespace Selrodex.UnifiedClient.Services.Models.Analytics;

/// <summary>
/// Describes a PowerBI workspace object that can be embedded (Report or Dashboard)
/// </summary>
public class PowerBIEmbeddable
{
    /// <summary>
    /// Blank constructor - values are filled in by deserializing transmitted data
    /// </summary>
    public PowerBIEmbeddable()
    {
    }

    /// <summary>
    /// Constructor with values - used when copying from another instance
    /// </summary>
    /// <param name="id">Identifier</param>
    /// <param name="name">Name</param>
    /// <param name="url">Embeddable URL</param>
    /// <param name="embedToken">Embed token (valid for a limited time - ~60 minutes)</param>
    /// <param name="type">Type of object being embedded (ie. report or dashboard)</param>
    public PowerBIEmbeddable(Guid id, string name, string url, string embedToken, PowerBIEmbeddableType type)
    {
        Id = id;
        Name = name;
        Url = url;
        EmbedToken = embedToken;
        Type = type;
    }

    /// <summary>
    /// Class conversation constructor
    /// </summary>
    /// <param name="report">Report structure from PowerBI API</param>
    /// <param name="embedToken">Embed token (optional)</param>
    public PowerBIEmbeddable(Report report, string embedToken = "") : this(report.Id, report.Name, report.EmbedUrl, embedToken, PowerBIEmbeddableType.Report)
    {
    }

    /// <summary>
    /// Class conversation constructor
    /// </summary>
    /// <param name="dashboard">Dashboard structure from PowerBI API</param>
    /// <param name="embedToken">Embed token (optional)</param>
    public PowerBIEmbeddable(Dashboard dashboard, string embedToken = "") : this(dashboard.Id, dashboard.DisplayName, dashboard.EmbedUrl, embedToken, PowerBIEmbeddableType.Dashboard)
    {
    }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Guid identifier for the embeddable object, unified for reports and dashboards
    /// </summary>
    public Guid Id { get; set; } = Guid.Empty;

    /// <summary>
    /// Human-friendly name of the report or dashboard
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// URL used for embedding (as in the PowerBI SDK)
    /// </summary>
    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// A token that the client requires to populate an embeddable view (Report or Dashboard).
    /// Lasts by default for 60 minutes, at which point a request to refresh the token must be made.
    /// </summary>
    public string EmbedToken { get; set; } = string.Empty;

    /// <summary>
    /// Type of embeddable
    /// </summary>
    public PowerBIEmbeddableType Type { get; set; }

    /// <summary>
    /// Determines whether or not this embeddable is useful for embedding (i.e. has an ID)
    /// </summary>
    public bool IsValid => Id != Guid.Empty;
}
