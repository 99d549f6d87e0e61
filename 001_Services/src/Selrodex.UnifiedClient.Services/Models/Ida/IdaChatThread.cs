/*
 * Represents a chat thread with an id, messages, participants, topic, group, last message and last
 * activity time. The second constructor builds it from a ChatHistory, and ChatThreadId derives the
 * prefixed thread id from Id.
 */
using Selrodex.UnifiedClient.Services.Models.Chat;

namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaChatThread
{
    public IdaChatThread() { }

    /// <summary>
    /// Each participant is copied into a new Participant object, so the thread does not share
    /// entries with the history. Messages and Id are not filled here and stay empty.
    /// </summary>
    public IdaChatThread(ChatHistory chatHistory)
    {
        LastMessage = chatHistory.LastMessage;
        LastActivityUtc = chatHistory.LastActivityUtc;
        foreach (var participant in chatHistory.Participants)
        {
            Participant p = new Participant()
            {
                DisplayName = participant.DisplayName,
                Id = participant.Id
            };
            Participants.Add(p);
        }
        Topic = chatHistory.Topic;
        GroupId = chatHistory.GroupId;
    }

    public const string IdaThreadIdPrefix = "ida-";

    /// <summary>
    /// Example: Id "42" gives "ida-42". An empty Id is returned as is, with no prefix.
    /// </summary>
    public string ChatThreadId
        => string.IsNullOrEmpty(Id) ? Id : $"{IdaThreadIdPrefix}{Id}";

    public DateTimeOffset? LastActivityUtc { get; internal set; }

    public string Id { get; set; } = String.Empty;

    public List<IdaChatMessage> Messages { get; set; } = new List<IdaChatMessage>();
    public List<Participant> Participants { get; set; } = new List<Participant>();
    public string Topic { get; internal set; } = string.Empty;
    public string LastMessage { get; set; } = string.Empty;

    public string GroupId { get; internal set; } = string.Empty;
}
