using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

/// <summary>The custom media profiles setting (CallServiceSettings:CustomMediaProfiles), kept as JSON in the app settings.</summary>
public class CustomMediaProfilesSettingsDM
{
    public List<MediaProfileDM> CustomMediaProfiles { get; set; } = new();

    public static CustomMediaProfilesSettingsDM FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new CustomMediaProfilesSettingsDM();
        }

        try
        {
            var settings = JsonConvert.DeserializeObject<CustomMediaProfilesSettingsDM>(json) ?? new CustomMediaProfilesSettingsDM();
            settings.CustomMediaProfiles ??= new();
            return settings;
        }
        catch (JsonException)
        {
            return new CustomMediaProfilesSettingsDM();
        }
    }

    public string ToJson() => JsonConvert.SerializeObject(this);
}
