namespace Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

/// <summary>A custom media profile as the media profile settings edit it.</summary>
public class CustomMediaProfileItemComponentDM : MediaProfileDM
{
    public bool IsCurrentDefaultProfile { get; set; }

    public bool IsExpanded { get; set; }

    public bool IsNew { get; set; }
}

public static class CustomMediaProfileItemComponentDMExtensions
{
    public static CustomMediaProfileItemComponentDM ToCustomMediaProfileItemComponentDM(this MediaProfileDM mediaProfile, bool isCurrentDefaultProfile) => new()
    {
        Id = mediaProfile.Id,
        Name = mediaProfile.Name,
        MaxHeight = mediaProfile.MaxHeight,
        MaxFrameRate = mediaProfile.MaxFrameRate,
        MaxBitRate = mediaProfile.MaxBitRate,
        IsCurrentDefaultProfile = isCurrentDefaultProfile
    };
}
