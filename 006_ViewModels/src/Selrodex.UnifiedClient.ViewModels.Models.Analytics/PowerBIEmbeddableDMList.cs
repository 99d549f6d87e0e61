namespace Selrodex.UnifiedClient.ViewModels.Models.Analytics;

/// <summary>Data model of PowerBIEmbeddableList.</summary>
public class PowerBIEmbeddableDMList : List<PowerBIEmbeddableDM>
{
}
