/*
 * Lists thumbnail states; the first four have fixed values, and Error through Submitted continue
 * implicitly as 4 to 9.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels;

public enum KnowledgeItemThumbnailStateDM
{
    Unknown = 0,
    Available = 1,
    NotFound = 2,
    AccessDenied = 3,
    Error,
    Unavailable,
    CheckedOut,
    Loaded,
    Failed,
    Submitted
}
