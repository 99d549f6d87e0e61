/*
 * Lists five knowledge action contexts with implicit values; Contacts is 0 and so the default,
 * while None is 2.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels;

public enum KnowledgeActionContext
{
    Contacts,
    Collection,
    None,
    SelectCollection,
    Call
}
