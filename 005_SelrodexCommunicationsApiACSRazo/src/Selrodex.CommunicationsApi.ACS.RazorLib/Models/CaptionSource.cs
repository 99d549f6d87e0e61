/*
 * Origin of a caption: ACS speech, ACS captions, or custom recognition or translation.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum CaptionSource
{
    AcsSpoken,
    AcsCaption,
    CustomRecognized,
    CustomTranslated
}
