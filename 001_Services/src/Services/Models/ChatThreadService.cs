/*
 * Request models for chat threads: creating a thread with a topic, an optional group and a
 * participant list, and setting a thread's new-message count.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;

using Selrodex.UnifiedClient.Services.Models;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class CreateChatThreadRequest
{
    public string? Topic { get; set; }
    public string? GroupId { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is not null unless a caller assigns null.
    /// </summary>
    public List<Participant> Participants { get; set; } = new List<Participant>();
}

public class Participant
{
    public string? Id { get; set; }
    public string? DisplayName { get; set; }
}

public class UpdateNewMessageCountRequest
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string ChatThreadId { get; set; } = string.Empty;
    public int NewMessageCount { get; set; }
}
