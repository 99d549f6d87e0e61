using System;
using System.Collections.Generic;
using JsonSubTypes;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    /// <summary>
    /// Represents an item within a knowledge collection.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), nameof(ItemType))]
    [JsonSubtypes.KnownSubType(typeof(ImageKnowledgeItem), KnowledgeItemType.Image)]
    [JsonSubtypes.KnownSubType(typeof(CallKnowledgeItem), KnowledgeItemType.Call)]
    [JsonSubtypes.KnownSubType(typeof(MeetingKnowledgeItem), KnowledgeItemType.Meeting)]
    [JsonSubtypes.KnownSubType(typeof(CallRecordingKnowledgeItem), KnowledgeItemType.CallRecording)]
    [JsonSubtypes.KnownSubType(typeof(VideoRecordingKnowledgeItem), KnowledgeItemType.VideoRecording)]
    [JsonSubtypes.KnownSubType(typeof(FileKnowledgeItem), KnowledgeItemType.File)]
    public class KnowledgeItem
    {

        /// <summary>
        /// Gets or sets the ID of the knowledge item.
        /// </summary>
        public virtual string Id { get; set; } = Guid.NewGuid().ToString(); // Default to a new GUID

        /// <summary>
        /// Gets or sets the name of the knowledge item.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the display name of the knowledge item.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the owner ID of the knowledge item.
        /// </summary>
        public string AuthorId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the author of the knowledge item.
        /// </summary>
        public string Author { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the created time of the knowledge item.
        /// </summary>
        public DateTime CreatedDateTime { get; set; } = DateTime.UtcNow; // Default to current time

        /// <summary>
        /// Gets or sets the item type.
        /// </summary>
        public KnowledgeItemType ItemType { get; set; }

        /// <summary>
        /// Gets reference Id of the item.
        /// </summary>
        public virtual string ReferenceId => Id;

        /// <summary>
        /// Gets or sets the list of tags associated with the knowledge item.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        /// <inheritdoc />
        public override string ToString()
        {
            return $"Id: {Id}, Name: {Name}, DisplayName: {DisplayName}, Type: {ItemType}";
        }
    }
}
