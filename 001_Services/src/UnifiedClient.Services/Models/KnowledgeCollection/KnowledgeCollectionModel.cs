using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    /// <summary>
    /// Represents a knowledge collection.
    /// </summary>
    public class KnowledgeCollection : ObservableObject
    {
        /// <summary>
        /// Gets or sets the ID of the knowledge collection.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString(); // Default to a new GUID

        /// <summary>
        /// Gets or sets the name of the knowledge collection.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the description of the knowledge collection.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the author of the knowledge collection.
        /// </summary>
        public string Author { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Id of the Author of the knowledge collection.
        /// </summary>
        public string AuthorId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the start time of the knowledge collection.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.UtcNow; // Default to current time

        /// <summary>
        /// Gets or sets the last updated time of the knowledge collection.
        /// </summary>
        public DateTime LastUpdated { get; set; } = DateTime.MinValue; // Default to minimum date

        /// <summary>
        /// Gets or sets the integration of the knowledge collection.
        /// </summary>
        public KnowledgeIntegration Integration { get; set; }

        /// <summary>
        /// Gets or sets the list of knowledge items in the collection.
        /// </summary>
        public List<KnowledgeItem> Items { get; set; } = new List<KnowledgeItem>();

        /// <summary>
        /// Gets a list images of type ImageKnowledgeItem.
        /// </summary>
        public List<ImageKnowledgeItem> Images => Items.FindAll(i => i is ImageKnowledgeItem).ConvertAll(i => (ImageKnowledgeItem)i);

        /// <summary>
        /// Gets a list calls of type CallKnowledgeItem.
        /// </summary>
        public List<CallKnowledgeItem> Calls => Items.FindAll(i => i is CallKnowledgeItem).ConvertAll(i => (CallKnowledgeItem)i);

        /// <summary>
        /// Gets a list of call recordings of type CallRecordingKnowledgeItem.
        /// </summary>
        public List<CallRecordingKnowledgeItem> CallRecordings => Items.FindAll(i => i is CallRecordingKnowledgeItem).ConvertAll(i => (CallRecordingKnowledgeItem)i);

        /// <summary>
        /// Gets a list of video recordings of type VideoRecordingKnowledgeItem.
        /// </summary>
        public List<VideoRecordingKnowledgeItem> VideoRecordings => Items.FindAll(i => i is VideoRecordingKnowledgeItem).ConvertAll(i => (VideoRecordingKnowledgeItem)i);

        /// <summary>
        /// Gets a list of images associated with a specific server call ID.
        /// </summary>
        /// <param name="serverCallId">The server call ID.</param>
        /// <returns>The list of images associated with the specified server call ID.</returns>
        public List<ImageKnowledgeItem> ImagesForCall(string serverCallId) => Images.Where(i => i.ServerCallId == serverCallId).ToList();

        /// <summary>
        /// Gets a list of SharePoint-specific knowledge items.
        /// </summary>
        public List<ISharePointKnowledgeItem> SharePointItems => Items.FindAll(i => i is ISharePointKnowledgeItem).ConvertAll(i => (ISharePointKnowledgeItem)i);

        /// <summary>
        /// Gets or sets the state of the knowledge collection.
        /// </summary>
        public KnowledgeCollectionState State { get; set; } = KnowledgeCollectionState.Unknown;

        /// <summary>
        /// Gets or sets the list of users with whom the knowledge collection is shared.
        /// </summary>
        public List<string> SharedWith { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the list of tags associated with the knowledge collection.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the iQ report URL associated with the knowledge collection.
        /// </summary>
        public string ReportUrl { get; set; } = string.Empty;

        /// <inheritdoc />
        public override string ToString()
        {
            return $"ID: {Id}, Name: {Name}, Description: {Description}, Author: {Author}, StartTime: {StartTime}";
        }
    }
}
