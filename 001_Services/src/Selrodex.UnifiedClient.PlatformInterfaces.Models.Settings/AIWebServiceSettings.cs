namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.Settings;

/// <summary>The address of an AI web service, such as computer vision.</summary>
public class AIWebServiceSettings
{
    public string? Url { get; set; }
}
