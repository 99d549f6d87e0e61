using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IMeetingService : IServiceBase<MeetingNotificationCode>
    {
        /// <summary>
        /// Creates a new Microsoft Teams meeting for the organizer.
        /// </summary>
        /// <param name="createMeetingRequest">See the <see cref="MeetingRequest"/> model for details.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        /// <returns>The created <see cref="Meeting"/>.</returns>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        Task<Meeting> CreateMeetingAsync(MeetingRequest createMeetingRequest, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an online Microsoft Teams meeting.
        /// </summary>
        /// <param name="meetingId">The id of the meeting to update.</param>
        /// <param name="updateMeetingRequest">See the <see cref="MeetingRequest"/> model for details.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        /// <returns>The updated <see cref="Meeting"/>.</returns>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        Task<Meeting> UpdateMeetingAsync(string meetingId, MeetingRequest updateMeetingRequest, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets an online Microsoft Teams meeting. Only the specified property is returned.
        /// </summary>
        /// <param name="meetingId">The id of the meeting to get.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        /// <returns>The updated <see cref="Meeting"/>.</returns>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        Task<Meeting> GetMeetingAsync(string meetingId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the meetings of a user by the minimum time and maximum time of the meetings.
        /// </summary>
        /// <returns>The meetings.</returns>
        /// <param name="minTime">The earliest start time of the meetings.</param>
        /// <param name="maxTime">The lastest end time of the meetings.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        Task<List<Meeting>> QueryMeetingsAsync(DateTime minTime, DateTime maxTime, CancellationToken cancellationToken = default);

        /// <summary>
        /// Joins an online Microsoft Teams meeting as the user whose access token is used. Response does not indicate the final success of the operation.
        /// For production apps, show the results of the join operation as a separate processing step from the original REST API request.
        /// </summary>
        /// <returns>An awaitable <see cref="Task"/> that determines if joining as an fails.</returns>
        /// <param name="meetingId">The id of the meeting to join.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        Task<bool> JoinMeetingAsync(string meetingId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Cancels an online Microsoft Teams meeting and sends cancellation notices to all attendees.
        /// </summary>
        /// <param name="meetingId">The id of the meeting to cancel.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        Task<bool> CancelMeetingAsync(string meetingId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds participants to a Microsoft Teams meeting and sends invitation notices.
        /// </summary>
        /// <param name="meetingId">The id of the meeting to add participants to.</param>
        /// <param name="participantRequest">See the <see cref="MeetingParticipantRequest"/> model for details.</param>
        /// <param name="cancellationToken">A token that cancels the request.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        Task<bool> AddParticipantsToMeetingAsync(string meetingId, MeetingParticipantRequest participantRequest, CancellationToken cancellationToken = default);

        /// <summary>
        /// Parses a meeting id out of a meeting link.
        /// </summary>
        /// <param name="meetingLink">The link containing the meeting id.</param>
        /// <returns>The parsed meeting id or an empty string if no id is parsed.</returns>
        string ParseIdFromMeetingLink(string meetingLink);
    }
}
