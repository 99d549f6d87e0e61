using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

/// <summary>The custom messages setting (UserInterface:CustomMessages), kept as JSON in the app settings.</summary>
public class CustomMessagesSettingsDM
{
    public bool ShowLoginMessage { get; set; }

    public string? LoginMessage { get; set; }

    public static CustomMessagesSettingsDM FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new CustomMessagesSettingsDM();
        }

        try
        {
            return JsonConvert.DeserializeObject<CustomMessagesSettingsDM>(json) ?? new CustomMessagesSettingsDM();
        }
        catch (JsonException)
        {
            return new CustomMessagesSettingsDM();
        }
    }

    public string ToJson() => JsonConvert.SerializeObject(this);
}
