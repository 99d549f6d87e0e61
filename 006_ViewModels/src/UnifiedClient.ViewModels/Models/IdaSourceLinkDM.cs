/*
 * Classifies a reference path into a typed source. The IdaSourceLinkDM constructor splits the path
 * on slashes and picks a chat, collection, call, call summary, image or document source. When no
 * rule matches, it falls back to an unknown source that keeps the raw path as its URL. Call,
 * summary and image sources all derive from IdaCollectionItemSourceDM through aliases, so each
 * carries a collection id and an item id. GetCollectionId reads the collection id back from
 * whichever collection-based source was chosen.
 */
using System.Web;

namespace Selrodex.UnifiedClient.ViewModels.Models;

using CallSource = IdaCollectionItemSourceDM;
using CallSummarySource = IdaCollectionItemSourceDM;
using ImageSource = IdaCollectionItemSourceDM;

public interface IIdaSource
{
    string Label { get; }
}

public class IdaChatSourceDM : IIdaSource
{
    public string Label { get; }
    public string ChatThreadId { get; }
    public DateTime DateTime { get; }

    public IdaChatSourceDM(string label, string chatThreadId, string datetimeDecoded)
    {
        Label = label;
        ChatThreadId = chatThreadId;
        // Requires exactly this pattern, with milliseconds and a trailing Z, read as UTC; any
        // other form, even one without milliseconds, throws ArgumentException, which propagates
        // out of the IdaSourceLinkDM constructor.
        if (!DateTime.TryParseExact(
                datetimeDecoded,
                "yyyy-MM-ddTHH:mm:ss.fffZ",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal,
                out DateTime _datetime
            ))
        {
            throw new ArgumentException("Invalid datetime format.");
        }

        DateTime = _datetime;
    }
}

/// <summary>
/// Adds an item id under a collection and serves as the base for call, call summary and image
/// sources.
/// </summary>
public class IdaCollectionItemSourceDM : IdaCollectionSourceDM
{
    public string ItemId { get; }
    public IdaCollectionItemSourceDM(string label, string collectionId, string itemId) : base(label, collectionId)
    {
        ItemId = itemId;
    }
}

public class IdaCallSourceDM : CallSource
{
    public IdaCallSourceDM(string label, string collectionId, string callId)
        : base(label, collectionId, callId) { }
}

public class IdaCallSummarySourceDM : CallSummarySource
{
    public IdaCallSummarySourceDM(string label, string collectionId, string summaryId)
        : base(label, collectionId, summaryId) { }
}

public class IdaImageSourceDM : ImageSource
{
    public IdaImageSourceDM(string label, string collectionId, string imageId)
        : base(label, collectionId, imageId) { }
}

public class IdaCollectionSourceDM : IIdaSource
{
    public string Label { get; }
    public string CollectionId { get; }

    public IdaCollectionSourceDM(string label, string collectionId)
    {
        Label = label;
        CollectionId = collectionId;
    }
}

public class IdaUnknownSourceDM : IIdaSource
{
    public string Label { get; }
    public string Url { get; }

    public IdaUnknownSourceDM(string label, string url)
    {
        Label = label;
        Url = url;
    }
}

/// <summary>
/// Keeps the label and URL of the unknown source and adds the document id, document source id and
/// whether the host was SharePoint.
/// </summary>
public class IdaDocumentSourceDM : IdaUnknownSourceDM
{
    public string Id { get; }
    public string DocumentSource { get; }
    public bool IsSharePoint { get; }

    public IdaDocumentSourceDM(string id, string documentSource, string label, string url, bool isSharePoint) : base(label, url)
    {
        Id = id;
        DocumentSource = documentSource;
        IsSharePoint = isSharePoint;
    }
}

public class IdaSourceLinkDM
{
    public IIdaSource Source { get; }

    public IdaSourceLinkDM(string path, string linkLabel = "", string documentSourceId = "", string documentId = "")
    {
        // Empty entries are dropped, so leading, trailing or doubled slashes do not change the
        // segment count: "/chat/a/b/" gives three parts.
        var pathParts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        // Stays in place when no rule below matches, including three-segment paths whose first
        // segment is not recognized.
        Source = new IdaUnknownSourceDM(linkLabel, path);

        // For example, "knowledgeCollection/abc%20d" gives a collection source with the id "abc
        // d".
        if (pathParts.Length == 2 && pathParts[0] == "knowledgeCollection")
        {
            Source = new IdaCollectionSourceDM(linkLabel, HttpUtility.UrlDecode(pathParts[1]));
        }
        else if (pathParts.Length == 3)
        {
            // In the three-segment forms, the second segment is the thread or collection id and
            // the third is the timestamp or item id, both URL-decoded.
            if (pathParts[0] == "chat")
            {
                Source = new IdaChatSourceDM(linkLabel, HttpUtility.UrlDecode(pathParts[1]), HttpUtility.UrlDecode(pathParts[2]));
            }
            else if (pathParts[0] == "knowledgeCollectionCall")
            {
                Source = new IdaCallSourceDM(linkLabel, HttpUtility.UrlDecode(pathParts[1]), HttpUtility.UrlDecode(pathParts[2]));
            }
            else if (pathParts[0] == "knowledgeCollectionCallSummary")
            {
                Source = new IdaCallSummarySourceDM(linkLabel, HttpUtility.UrlDecode(pathParts[1]), HttpUtility.UrlDecode(pathParts[2]));
            }
            else if (pathParts[0] == "knowledgeCollectionImage")
            {
                Source = new IdaImageSourceDM(linkLabel, HttpUtility.UrlDecode(pathParts[1]), HttpUtility.UrlDecode(pathParts[2]));
            }
        }
        else if (pathParts.LastOrDefault()?.Trim().EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ?? false)
        {
            // Reached only when the tests above fail and the last segment, trimmed, ends in .pdf
            // ignoring case, so a three-segment path never gets here. The host check is a plain
            // substring test on the whole path, and a .pdf on any other host stays an unknown
            // source.
            if (path.Contains(".sharepoint.com/") || path.Contains(".sharepoint.us/"))
            {
                // Passes documentId as Id and documentSourceId as DocumentSource; both are empty
                // strings when the caller omits them.
                Source = new IdaDocumentSourceDM(documentId, documentSourceId, linkLabel, path, true);
            }
            else if (path.Contains(".blob.core.windows.net/") || path.Contains(".blob.core.usgovcloudapi.net/"))
            {
                Source = new IdaDocumentSourceDM(documentId, documentSourceId, linkLabel, path, false);
            }
        }
    }

    /// <summary>
    /// Call, summary and image sources are tested before their collection base type, which alone
    /// would match them all; chat, document and unknown sources give null.
    /// </summary>
    public string? GetCollectionId() => Source switch
    {
        IdaCallSourceDM s => s.CollectionId,
        IdaCallSummarySourceDM s => s.CollectionId,
        IdaImageSourceDM s => s.CollectionId,
        IdaCollectionSourceDM s => s.CollectionId,
        _ => null
    };
}
