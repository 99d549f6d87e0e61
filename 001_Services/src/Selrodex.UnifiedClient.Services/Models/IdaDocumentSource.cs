/*
 * Defines the shared shape of a document source and its indexing status. IdaDocumentSource holds
 * the endpoint, key, search and BM25 options plus a Status; subclasses fix Type and extend
 * IsEmpty. IdaDocumentSourceIndexStatus tracks two IndexStatus values, Source and Chunk. Merge
 * folds another status into each of them in place, and Resolved picks the one to report, which
 * InProgress then reads.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models;

[JsonConverter(typeof(IdaDocumentSourceConverter))]
public abstract class IdaDocumentSource
{
    public string Id { get; set; } = string.Empty;

    //used to identify the dimension section in powerbi
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Virtual so that subclasses can pin it with a getter-only override. The converter reads this
    /// field to choose the concrete type.
    /// </summary>
    public virtual IdaDocumentSourceType Type { get; set; }

    public string Endpoint { get; set; } = string.Empty;

    public string Key { get; set; } = string.Empty;

    public bool UseDefaultAISearch { get; set; } = true;

    public Bm25Options? Bm25Options { get; set; }

    //used to show indexing status in UI
    public IdaDocumentSourceIndexStatus Status { get; set; } = new();

    /// <summary>
    /// True only when both Endpoint and Key are null or empty; the extension method accepts null
    /// strings. Subclasses add their own fields to this check with &amp;&amp;.
    /// </summary>
    public virtual bool IsEmpty()
    {
        return
            Endpoint.IsNullOrEmpty() &&
            Key.IsNullOrEmpty();
    }
}

public class IdaDocumentSourceIndexStatus
{
    public class IndexStatus
    {
        //for UI this means indexing is still in progress
        public string? Status { get; set; }

        //when the index finished running
        public DateTime? IndexTime { get; set; }

        /// <summary>
        /// Both values must be set. A status without a time, or a time without a status, counts as
        /// no status.
        /// </summary>
        public bool HasStatus => Status != null && IndexTime != null;

        /// <summary>
        /// Changes this instance using other. For example, own {null, null} merged with other
        /// {Success, 10:00} copies both values. Own {Success, 10:00} merged with other {InProgress,
        /// 09:00} takes both values from other, even though its time is earlier.
        /// </summary>
        public void Merge(IndexStatus other)
        {
            // An other that lacks either a non-empty status or a time is ignored entirely.
            if (!other.Status.IsNullOrEmpty() && other.IndexTime.HasValue)
            {
                //In Progress always takes precedence
                if (Status.IsNullOrEmpty() || other.Status == IN_PROGRESS)
                {
                    Status = other.Status;
                }

                if (IndexTime == null || other.Status == IN_PROGRESS)
                {
                    IndexTime = other.IndexTime;
                }
                else if (IndexTime != null)
                {
                    DateTime[] dates =
                    [
                        IndexTime.GetValueOrDefault(DateTime.MinValue),
                        other.IndexTime.GetValueOrDefault(DateTime.MinValue),
                    ];
                    // Keeps the later of the two times. For example, own {Success, 10:00} merged
                    // with other {Success, 11:00} ends with 11:00.
                    IndexTime = dates.Max();
                }
            }
        }
    }

    public IndexStatus Source { get; set; } = new IndexStatus();
    public IndexStatus Chunk { get; set; } = new IndexStatus();

    /// <summary>
    /// Returns one of the two existing instances rather than a copy, so changing the result changes
    /// Source or Chunk.
    /// </summary>
    public IndexStatus Resolved
    {
        get
        {
            var resolved = Chunk;
            // An in-progress entry wins, and Chunk is chosen when both are in progress.
            if (Chunk.Status == IN_PROGRESS || Source.Status == IN_PROGRESS)
            {
                resolved = Chunk.Status == IN_PROGRESS ? Chunk : Source;
            }
            else if (Source.HasStatus && Chunk.HasStatus)
            {
                // When both are set and neither is Success, the later time wins, with Chunk
                // winning a tie. Otherwise the entry that is not Success wins, and Source is
                // chosen when both are Success. For example, Chunk {Success, 10:00} and Source
                // {Failed, 09:00} resolve to Source.
                if (Chunk.Status != SUCCESS && Source.Status != SUCCESS)
                {
                    resolved = Chunk.IndexTime! >= Source.IndexTime! ? Chunk : Source;
                }
                else
                {
                    resolved = Chunk.Status != SUCCESS ? Chunk : Source;
                }
            }
            else
            {
                // When at most one entry has a full status, Chunk is used if it has one and Source
                // otherwise, even if Source is empty too.
                resolved = Chunk.HasStatus ? Chunk : Source;
            }

            return resolved;
        }
    }

    /// <summary>
    /// Source is merged only with Source and Chunk only with Chunk; the two never mix.
    /// </summary>
    public void Merge(IdaDocumentSourceIndexStatus other)
    {
        Source.Merge(other.Source);
        Chunk.Merge(other.Chunk);
    }

    public const string IN_PROGRESS = "InProgress";
    public const string SUCCESS = "Success";

    /// <summary>
    /// Resolved picks any in-progress entry first, so this is true whenever Source or Chunk is
    /// InProgress.
    /// </summary>
    public bool InProgress => Resolved.Status == IN_PROGRESS;
}
