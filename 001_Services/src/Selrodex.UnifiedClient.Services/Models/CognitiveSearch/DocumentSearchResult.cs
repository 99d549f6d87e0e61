/*
 * Shapes for a single search hit: the matched document's data with an optional score and reranker
 * score, plus a small user type for authors, access list entries and collaborators. Every property
 * has a non-null default except the two scores and the user fields, so code reading a hit whose
 * fields were never filled in still gets empty strings, empty lists or fixed dates.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.CognitiveSearch
{
    public class DocumentUser
    {
        public string? Id { get; set; }

        public string? DisplayName { get; set; }
    }

    public class DocumentSearchResult
    {
        public DocumentData Document { get; set; } = new();

        /// <summary>
        /// Stays null when the hit carries no score; the same holds for RerankerScore.
        /// </summary>
        public double? Score { get; set; } = null;

        public double? RerankerScore { get; set; } = null;

        public class DocumentData
        {
            public string Id { get; set; } = String.Empty;

            public string TenantId { get; set; } = String.Empty;

            public DocumentType Type { get; set; } = DocumentType.Unknown;

            /// <summary>
            /// Both dates default to the time the object is created, so an unset date looks like
            /// "now" rather than empty.
            /// </summary>
            public DateTime StartDate { get; set; } = DateTime.UtcNow;

            public DateTime? EndDate { get; set; } = DateTime.UtcNow;

            /// <summary>
            /// MinValue marks a document with no known modification time.
            /// </summary>
            public DateTime LastModified { get; set; } = DateTime.MinValue;

            public List<string> Tags { get; set; } = new();

            public DocumentUser Author { get; set; } = new();

            public List<DocumentUser> ACL { get; set; } = new();

            public string Name { get; set; } = String.Empty;

            public string Content { get; set; } = String.Empty;

            public List<DocumentUser> Collaborators { get; set; } = new();
        }
    }
}
