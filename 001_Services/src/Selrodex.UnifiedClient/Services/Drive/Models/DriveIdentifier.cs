/*
 * Item id and drive id pair read from a JSON string.
 */
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class DriveIdentifier
{
    public string ItemId { get; init; } = string.Empty;

    public string DriveId { get; init; } = string.Empty;

    /// <summary>
    /// Any deserialisation exception gives null, and so does the JSON literal null. Missing
    /// properties keep their empty-string defaults.
    /// </summary>
    public static DriveIdentifier? Parse(string id)
    {
        try
        {
            return JsonConvert.DeserializeObject<DriveIdentifier>(id);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
