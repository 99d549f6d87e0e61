/*
 * An immutable bundle of the meeting, event topic, and video and mute choices used for joining.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public readonly record struct JoinMeetingParameters(MeetingDM? Meeting, string? CalendarEventTopic, bool WithVideo, bool Muted);
