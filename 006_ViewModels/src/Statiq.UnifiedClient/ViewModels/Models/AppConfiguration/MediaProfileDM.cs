/*
 * Defines a media profile model with nullable caps on frame height, frame rate and bitrate, plus
 * four fixed profiles. Auto sets every cap to 0, while Low, Medium and High raise the height cap
 * from 240 to 480 to 720. Frame rate stays at 10 for those three, and bitrate is 250 for Low and
 * 1000 for Medium and High. Profiles returns these shared static instances, so a change made
 * through any reference is seen everywhere.
 */
using Selrodex.UnifiedClient.ViewModels.Models.Call;
namespace Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

/// <summary>
/// Static configuration model requested by the Call UX
/// </summary>
public class MediaProfileDM
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int? MaxHeight { get; set; }
    public int? MaxFrameRate { get; set; }
    public int? MaxBitRate { get; set; }
}

public static class DefaultMediaProfiles
{
    public static readonly MediaProfileDM AutoMediaProfile = new MediaProfileDM()
    {
        Id = AutoMediaProfileId,
        Name = AutoMediaProfileName,
        MaxHeight = 0,
        MaxFrameRate = 0,
        MaxBitRate = 0
    };

    public static readonly MediaProfileDM LowMediaProfile = new MediaProfileDM()
    {
        Id = LowMediaProfileId,
        Name = LowMediaProfileName,
        MaxHeight = 240,
        MaxFrameRate = 10,
        MaxBitRate = 250
    };

    public static readonly MediaProfileDM MediumMediaProfile = new MediaProfileDM()
    {
        Id = MediumMediaProfilId,
        Name = MediumMediaProfileName,
        MaxHeight = 480,
        MaxFrameRate = 10,
        MaxBitRate = 1000
    };

    public static readonly MediaProfileDM HighMediaProfile = new MediaProfileDM()
    {
        Id = HighMediaProfileId,
        Name = HighMediaProfileName,
        MaxHeight = 720,
        MaxFrameRate = 10,
        MaxBitRate = 1000
    };

    /// <summary>
    /// Each read builds a new list, but its entries are the same static objects in the fixed order
    /// Auto, Low, Medium, High.
    /// </summary>
    public static IReadOnlyList<MediaProfileDM> Profiles =>
   [
        AutoMediaProfile,
        LowMediaProfile,
        MediumMediaProfile,
        HighMediaProfile
   ];

    /// <summary>
    /// These are constants, so the field initializers above can use them even though they are
    /// declared later in the class.
    /// </summary>
    private const string AutoMediaProfileName = "Auto";
    private const string LowMediaProfileName = "Low";
    private const string MediumMediaProfileName = "Medium";
    private const string HighMediaProfileName = "High";

    private const string AutoMediaProfileId = "AutoProfileId";
    private const string LowMediaProfileId = "LowProfileId";
    private const string MediumMediaProfilId = "MediumProfileId";
    private const string HighMediaProfileId = "HighProfileId";
}
