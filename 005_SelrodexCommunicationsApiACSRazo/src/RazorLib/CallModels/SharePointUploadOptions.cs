/*
 * Holds the SharePoint drive id and folder path for uploads; IsValid requires both to be non-blank
 * and is left out of JSON.
 */
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public class SharePointUploadOptions
{
    [JsonIgnore]
    public bool IsValid => !string.IsNullOrWhiteSpace(DriveId) && !string.IsNullOrWhiteSpace(DriveItemFolderPath);
    
    public string DriveId { get; set; } = string.Empty;
    
    public string DriveItemFolderPath { get; set; } = string.Empty;
}
