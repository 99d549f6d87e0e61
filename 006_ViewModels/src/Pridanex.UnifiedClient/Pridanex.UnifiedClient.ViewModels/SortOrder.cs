/*
 * Sort direction; Unknown is zero, so it is the default value.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public enum SortOrder
{
    Unknown = 0,
    Ascending = 1,
    Descending = 2,
}
