/*
 * Describes one call event: its type, its reporter, the call and meeting ids, and the participants
 * added or removed. It also converts remote participant records into the event's own participant
 * form.
 */
using Selrodex.UnifiedClient.Services.Models.Call;
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.CallEvents
{
	public class CallEvent
	{
		/// <summary>
		/// Indicates if the call is a Teams call.
		/// </summary>
		public bool IsTeamsCall { get; set; } = false;

		public CallEventType EventType { get; set; } = CallEventType.Unknown;
		public string ReporterId { get; set; } = string.Empty;
		public string ServerCallId { get; set; } = string.Empty;
		public List<CallEventParticipant> AddedParticipants { get; set; } = [];
		public List<CallEventParticipant> RemovedParticipants { get; set; } = [];
		public string Topic { get; set; } = string.Empty;
		public string MeetingId { get; set; } = string.Empty;
		public string StartedByAcsId { get; set; } = string.Empty;
		/// <summary>
		/// Unless set, Timestamp holds the UTC time at which the object was created.
		/// </summary>
		public DateTime Timestamp { get; set; } = DateTime.UtcNow;

		/// <summary>
		/// Maps remote participants to call event participants.
		/// </summary>
		public static List<CallEventParticipant> Map(IEnumerable<RemoteParticipantInfo> remoteParticipants)
		{
			List<CallEventParticipant> participants = [];

			// A null sequence gives an empty list rather than an exception.
			if (remoteParticipants != null)
			{
				foreach (RemoteParticipantInfo remoteParticipant in remoteParticipants)
				{
					// A missing name becomes empty, and a participant counts as a Teams user only
					// when its kind is MicrosoftTeamsUser.
					participants.Add(new CallEventParticipant() 
					{ 
						Name = remoteParticipant.Name ?? string.Empty, 
						UserId = remoteParticipant.UserId,
						IsTeamsUser = (remoteParticipant.Kind == CommunicationIdentifierKind.MicrosoftTeamsUser)
					});
				}
			}

			return participants;
		}
	}
}
