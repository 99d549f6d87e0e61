/*
 * Kinds of indexed search documents; Unknown is -1, so the zero default is Collection.
 */
using System.Net.Http;

namespace Selrodex.UnifiedClient.Services.Models.CognitiveSearch
{
    public enum DocumentType
    {
        Unknown = -1,
        Collection,
        Chatlet,
        Call,
        Meeting,
        Image
    }
}
