/*
 * Marks a caption result as partial, final or of unknown kind.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum CaptionResultType
{
    Partial,
    Final,
    Unknown
}
