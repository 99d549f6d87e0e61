namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public record CaptionTranslationOptions(bool Enabled, HttpClient? HttpClient)
{
    public bool IsValid => HttpClient is not null;
}
