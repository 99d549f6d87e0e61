/*
 * Per-user settings holding an AppTheme, written to and read from JSON with Newtonsoft.
 */
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Models.UserSettings;

public class UserSettings
{
    public AppTheme AppTheme { get; set; }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// A null argument is passed as empty text. A null result, such as from the JSON literal null,
    /// yields default settings.
    /// </summary>
    public static UserSettings FromJson(string json)
    {
        return JsonConvert.DeserializeObject<UserSettings>(json ?? string.Empty) ?? new UserSettings();
    }
}
