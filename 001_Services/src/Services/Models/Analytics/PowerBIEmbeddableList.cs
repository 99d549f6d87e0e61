namespace Selrodex.UnifiedClient.Services.Models.Analytics;

/// <summary>
/// Contains a list of embeddable objects (Reports, Dashboards) as defined in the PowerBI API.
/// This class exists to make it easy to type the embeddable lists - containing IDs, names, urls, and embed tokens.
/// </summary>
public class PowerBIEmbeddableList : List<PowerBIEmbeddable>
{
}
