/*
 * Gives a collection's state with fixed values; Open is 0 and so the default.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels;

public enum KnowledgeCollectionStateDM
{
    Open = 0,
    Closed = 1,
    Unknown = 2
}
