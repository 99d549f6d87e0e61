/*
 * Declares a spotlight image load failure code and the load states.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public enum SpotlightImageCodeDM
{
    CallSpotlightImageFailedToLoad
}

public enum SpotlightImageLoadStatusDM
{
    Loading,
    Loaded,
    UnknownError,
    NotFound,
    AccessDenied
}
