namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Identifies a call participant by its kind and its MRI (for example 8:acs:..., 8:orgid:..., 4:+1..., 28:...).
/// </summary>
public record CommunicationIdentifier(CommunicationIdentifierKind Kind, string Id)
{
    public static CommunicationIdentifier Parse(string mri)
    {
        var kind = mri switch
        {
            _ when mri.StartsWith("8:acs:") || mri.StartsWith("8:spool:") || mri.StartsWith("8:dod-acs:") || mri.StartsWith("8:gcch-acs:") => CommunicationIdentifierKind.CommunicationUser,
            _ when mri.StartsWith("8:orgid:") || mri.StartsWith("8:dod:") || mri.StartsWith("8:gcch:") || mri.StartsWith("8:teamsvisitor:") => CommunicationIdentifierKind.MicrosoftTeamsUser,
            _ when mri.StartsWith("4:") => CommunicationIdentifierKind.PhoneNumber,
            _ when mri.StartsWith("28:") => CommunicationIdentifierKind.MicrosoftBot,
            _ => CommunicationIdentifierKind.Unknown,
        };

        return new CommunicationIdentifier(kind, mri);
    }
}
