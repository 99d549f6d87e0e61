/*
 * Plain data holder for one document Ida answered from, with its votes, plus an icon picked from
 * MudBlazor's outlined Material set by document type.
 */
using MudBlazor;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of IdaFeedbackSearchResult: a document Ida answered from, with its votes.</summary>
public class IdaFeedbackSearchResultDM
{
    public string DocumentId { get; set; } = string.Empty;

    public string CorrelationId { get; set; } = string.Empty;

    public string CollectionId { get; set; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// New results start as Included.
    /// </summary>
    public DocumentStateDM State { get; set; } = DocumentStateDM.Included;

    /// <summary>
    /// Nullable, and a null type falls to the default case in GetIcon.
    /// </summary>
    public DocumentTypeDM? Type { get; set; }

    public VotingDM Voting { get; set; } = new();

    public string AuthorId { get; set; } = string.Empty;

    /// <summary>
    /// These collections default to empty arrays, so a result that was never filled can still be
    /// enumerated.
    /// </summary>
    public IEnumerable<string> SharedWithIds { get; set; } = Array.Empty<string>();

    public IEnumerable<string> Content { get; set; } = Array.Empty<string>();

    public IEnumerable<string> Tags { get; set; } = Array.Empty<string>();

    public int Seq { get; set; }

    public object? Metadata { get; set; }

    /// <summary>
    /// Maps Type to an icon: a Meeting result shows the Event icon, while Unknown, null or any
    /// other value gives the Description icon.
    /// </summary>
    public string GetIcon() => Type switch
    {
        DocumentTypeDM.Collection => Icons.Material.Outlined.FolderOpen,
        DocumentTypeDM.Chatlet => Icons.Material.Outlined.Chat,
        DocumentTypeDM.Call => Icons.Material.Outlined.Call,
        DocumentTypeDM.Meeting => Icons.Material.Outlined.Event,
        DocumentTypeDM.Image => Icons.Material.Outlined.Image,
        _ => Icons.Material.Outlined.Description
    };
}
