using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionsViewModel
{
    /// <summary>The id of the call whose collection is <see cref="ActiveCallCollectionId"/>.</summary>
    [ObservableProperty]
    private string _activeCallId = string.Empty;
}
