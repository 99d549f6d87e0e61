namespace Selrodex.UnifiedClient.ViewModels;

public partial class IdaChatSuggestionsViewModel
{
    /// <summary>Starts the suggestions without waiting for the service to finish starting.</summary>
    public void Start()
    {
        _ = StartAsync();
    }
}
