/*
 * Holds one IsSpotlighted flag, false by default.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public class SpotlightProgress
{
    public bool IsSpotlighted { get; set; }
}
