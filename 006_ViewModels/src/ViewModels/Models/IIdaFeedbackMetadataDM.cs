namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// Metadata interface for IDA feedback, used to display details on document sources and charts
/// </summary>
public interface IIdaFeedbackMetadataDM
{
    IList<string> GetStrings();
}
