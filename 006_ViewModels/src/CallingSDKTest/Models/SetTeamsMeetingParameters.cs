using System.Collections.Generic;
using Selrodex.UnifiedClient.ViewModels.Call;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call
{
    /// <summary>
    /// Represents parameters for setting MS Teams Meeting
    /// </summary>
    public readonly record struct SetTeamsMeetingParameters(string TeamsMeetingLink, string CalendarEventTopic);

    public readonly record struct JoinTeamsMeetingParameters(string TeamsMeetingLink, string CalendarEventTopic, bool WithVideo, bool Muted);

    public readonly record struct JoinGroupCallParameters(string GroupId, string GroupTopic, bool WithVideo, bool Muted);

    /// <summary>
    /// Represents credentials needed for registration.
    /// </summary>
    public readonly record struct RegisterCredentials(string DisplayName, string UserId, string AccessToken);

    /// <summary>
    /// Class representing information about the joining party.
    /// </summary>
    public record CalleeInfo(string CalleeId, string CalleeName);

    public record RemoteVideoStreamInitializationRequest(IEnumerable<string> Ids, int Priority);

    public record VideoStreamInfo(string VideoStreamId, bool IsRendering, IVideoStreamViewModel VideoStreamViewModel);

}
