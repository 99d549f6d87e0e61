using Selrodex.UnifiedClient.Services.Models.Analytics;

namespace Selrodex.UnifiedClient.ViewModels.Models.Analytics;

/// <summary>Data model of PowerBIEmbeddable: a Power BI report or dashboard that can be embedded.</summary>
public class PowerBIEmbeddableDM
{
    public Guid Id { get; set; } = Guid.Empty;

    public string Name { get; set; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    public string EmbedToken { get; set; } = string.Empty;

    public PowerBIEmbeddableType Type { get; set; }

    public override string ToString() => Name;
}
