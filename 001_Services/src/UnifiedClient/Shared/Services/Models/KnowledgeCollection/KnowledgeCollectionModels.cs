/*
 * Contract for knowledge collection items that are SharePoint files, carrying what is needed to
 * find the file in its drive and whether it may be read or written.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public interface ISharePointKnowledgeItem
{
    public KnowledgeItemType ItemType { get; set; }
    public string Id { get; set; }
    public KnowledgeItemThumbnail Thumbnail { get; set; }
    public long FileSize { get; set; }
    public string Url { get; set; }
    public string DriveId { get; set; }
    public bool CanReadFile { get; set; }
    public bool CanWriteFile { get; set; }
}
