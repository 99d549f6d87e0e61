/*
 * Lists knowledge item kinds with explicit values 0 to 10, so None is the default and reordering
 * members keeps their numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels;

public enum KnowledgeItemTypeDM
{
    None = 0,
    Image = 1,
    Video = 2,
    Call = 3,
    Chat = 4,
    Contact = 5,
    Search = 6,
    Meeting = 7,
    CallRecording = 8,
    VideoRecording = 9,
    File = 10,
}
