/*
 * Kinds of communication identifier, with Unknown as a catch-all value.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum CommunicationIdentifierKind
{
    CommunicationUser,
    PhoneNumber,
    MicrosoftTeamsUser,
    MicrosoftBot,
    Unknown
}
