namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// Data Model of SearchBarPrimaryInput enum
/// <see cref="SearchBarPrimaryInput"/>
/// </summary>
public enum SearchBarPrimaryInputDM
{
    AskIda,
    Search
}
