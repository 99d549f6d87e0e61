namespace Selrodex.UnifiedClient.ViewModels.Models;
public interface IIdaSource
{
    /// <summary>
    /// The string that the UI will display for a source
    /// </summary>
    string Label { get; }
}
