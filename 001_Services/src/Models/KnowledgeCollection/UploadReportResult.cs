/*
 * Holds an uploaded report's file name, SharePoint URL and drive id.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class UploadReportResult
{
    public string FileName { get; set; } = string.Empty;

    public string SharePointUrl { get; set; } = string.Empty;

    public string DriveId { get; set; } = string.Empty;
}
