/*
 * Value record with an optional meeting id and an optional calendar event topic.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public readonly record struct SetMeetingParameters(string? MeetingId, string? CalendarEventTopic);
