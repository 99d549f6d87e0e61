/*
 * Wraps SharePoint upload settings for starting a recording; validity defers to them and is
 * skipped in JSON.
 */
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public class StartCallRecordingOptions
{
    [JsonIgnore]
    public bool IsValid => SharePointUploadOptions.IsValid;
    
    public SharePointUploadOptions SharePointUploadOptions { get; set; } = new();
}
