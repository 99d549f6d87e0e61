/*
 * Calls a meetings HTTP API through a named HttpClient to create, update, read, query, join and
 * cancel meetings and to add participants. Responses are deserialized with Newtonsoft.Json.
 * Successful create, update and cancel calls raise a notification through the base class's
 * NotificationHelper. Argument and signed-in user guards throw to the caller. Failures inside the
 * try blocks, cancellation included, are logged and turned into null or false.
 */
using System.Net.Http.Json;
using CommunityToolkit.Diagnostics;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class MeetingService : ServiceBase<MeetingNotificationCode>, IMeetingService
{
	/// <summary>
	/// Custom format for the query bounds in QueryMeetingsAsync; the values are already UTC, and
	/// the trailing Z is copied as a literal character, not computed from the value's kind.
	/// </summary>
	private const string DateTimeFormat = "yyy-MM-ddTHH:mm:ss.fffZ";
	private const string MeetingIdParameter = "meetingId";

	private readonly IAuthService _authService;
	private readonly HttpClient _httpClient;
	private readonly ILogger<MeetingService> _logger;

	public MeetingService(IAuthService authService, IHttpClientFactory httpClientFactory, ILogger<MeetingService> logger, IBaseServices baseServices) : base(baseServices)
	{
		_authService = authService;
		// The relative paths below, such as api/meetings, resolve against this named client's base
		// address.
		_httpClient = httpClientFactory.CreateClient("MEETING_API");
		_logger = logger;
	}

	/// <inheritdoc />
	public async Task<Meeting?> CreateMeetingAsync(MeetingRequest createMeetingRequest, CancellationToken cancellationToken = default)
	{
		// Stays null on a non-success status or on any exception; an OperationCanceledException is
		// also caught, so cancelling yields null instead of throwing.
		Meeting? meeting = null;

		try
		{
			HttpResponseMessage httpResponseMessage = await _httpClient.PostAsJsonAsync("api/meetings", createMeetingRequest, cancellationToken);
			
			if(httpResponseMessage.IsSuccessStatusCode)
			{
				// A body of JSON null deserializes to null, and the Created notification is then
				// still raised with NewMeeting null.
				meeting = 
					Newtonsoft.Json.JsonConvert.DeserializeObject<Meeting>(await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken));

				NotificationHelper.RaiseSuccess(MeetingNotificationCode.Created,
					new MeetingNotificationArgs
					{
						NewMeeting = meeting
					});
			}
		}
		catch (Exception e)
		{
			_logger.LogWarning(e, "Failed to create meeting with error {Message}", e.Message);
		}

		return meeting;
	}

	/// <inheritdoc />
	public async Task<Meeting?> UpdateMeetingAsync(string meetingId, MeetingRequest updateMeetingRequest,
		CancellationToken cancellationToken = default)
	{
		Meeting? updatedMeeting = null;

		try
		{
			// Read first so the notification can carry before and after states. GetMeetingAsync
			// logs its own failures and returns null, so the update still runs with OldMeeting
			// null. Its guard throws on a blank id, and that exception lands in the catch below.
			Meeting? oldMeeting = await GetMeetingAsync(meetingId, cancellationToken);

			HttpResponseMessage httpResponseMessage = 
				await _httpClient.PatchAsJsonAsync($"api/meetings/{meetingId}", updateMeetingRequest, cancellationToken);

			if(httpResponseMessage.IsSuccessStatusCode)
			{
				updatedMeeting = Newtonsoft.Json.JsonConvert.DeserializeObject<Meeting>(await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken));

				NotificationHelper.RaiseSuccess(MeetingNotificationCode.Updated,
					new MeetingNotificationArgs {OldMeeting = oldMeeting, NewMeeting = updatedMeeting});
			}
		}
		catch (Exception e)
		{
			_logger.LogWarning(e, "Failed to update meeting with error {Message}", e.Message);
		}

		return updatedMeeting;
	}

	/// <inheritdoc />
	public async Task<Meeting?> GetMeetingAsync(string meetingId, CancellationToken cancellationToken = default)
	{
		// Thrown before the try, so a null or whitespace id reaches the caller as an
		// ArgumentException instead of being logged.
		Guard.IsNotNullOrWhiteSpace(meetingId, MeetingIdParameter);

		Meeting? meeting = null;

		try
		{
			HttpResponseMessage httpResponseMessage = await _httpClient.GetAsync($"api/meetings/{meetingId}", cancellationToken);

			if(httpResponseMessage.IsSuccessStatusCode)
				meeting = Newtonsoft.Json.JsonConvert.DeserializeObject<Meeting>(await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken));
		}
		catch (Exception e)
		{
			// Read failures are logged at Debug, while the write operations log at Warning.
			_logger.LogDebug(e, "Error retrieving meeting: {Message}", e.Message);
		}

		return meeting;
	}

	/// <inheritdoc />
	public async Task<List<Meeting>?> QueryMeetingsAsync(DateTime minTime, DateTime maxTime, CancellationToken cancellationToken = default)
	{
		// Null means the request failed or was cancelled; a successful response holding an empty
		// JSON array gives an empty list, so callers can tell the two apart.
		List<Meeting>? meetings = null;

		try
		{
			// ToUniversalTime treats a DateTime of kind Unspecified as local time, so callers
			// should pass Utc or Local values to get the intended window.
			HttpResponseMessage httpResponseMessage =
				await _httpClient.GetAsync($"api/meetings" +
				                           $"?minTime={minTime.ToUniversalTime().ToString(DateTimeFormat)}" +
				                           $"&maxTime={maxTime.ToUniversalTime().ToString(DateTimeFormat)}", cancellationToken);

			if(httpResponseMessage.IsSuccessStatusCode)
				meetings = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Meeting>>(await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken));
		}
		catch (Exception e)
		{
			_logger.LogDebug(e, "Error retrieving meeting: {Message}", e.Message);
		}

		return meetings;
	}

	/// <inheritdoc />
	public async Task<bool> JoinMeetingAsync(string meetingId, CancellationToken cancellationToken = default)
	{
		Guard.IsNotNullOrWhiteSpace(meetingId, MeetingIdParameter);
		// Outside the try, so a missing user or user id throws to the caller; it also lets the
		// code below dereference _authService.User.
		Guard.IsNotNull(_authService.User?.UserId);

		try
		{
			// The participant is the signed-in user, built from _authService.User, with SendInvite
			// false.
			UserParticipantRequest participantRequest = new()
			{
				Id = _authService.User.UserId,
				Name = _authService.User.Name,
				Email = _authService.User.Email,
				SendInvite = false
			};

			HttpResponseMessage httpResponseMessage = await _httpClient.PostAsJsonAsync($"api/meetings/{meetingId}/join", participantRequest, cancellationToken);

			// Only the status is reported; joining raises no notification, unlike create, update
			// and cancel.
			return httpResponseMessage.IsSuccessStatusCode;
		}
		catch (Exception e)
		{
			_logger.LogWarning(e, "Error joining meeting: {Message}", e.Message);
		}

		return false;
	}

	/// <inheritdoc />
	public async Task<bool> CancelMeetingAsync(string meetingId, CancellationToken cancellationToken = default)
	{
		Guard.IsNotNullOrWhiteSpace(meetingId, MeetingIdParameter);
		// Only checks that a user is signed in; no user data goes into the cancel request, which
		// is a PATCH with no body.
		Guard.IsNotNull(_authService.User?.UserId);

		try
		{
			HttpResponseMessage httpResponseMessage = await _httpClient.PatchAsync($"api/meetings/{meetingId}/cancel", null, cancellationToken);

			if(httpResponseMessage.IsSuccessStatusCode)
			{
				Meeting? meeting =
					Newtonsoft.Json.JsonConvert.DeserializeObject<Meeting>(await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken));

				// The cancelled meeting is placed in OldMeeting and NewMeeting is left unset, the
				// reverse of Created.
				NotificationHelper.RaiseSuccess(MeetingNotificationCode.Cancelled,
					new MeetingNotificationArgs
					{
						OldMeeting = meeting
					});

				// True on any success status, even when the body deserializes to null.
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogWarning(e, "Error cancelling meeting: {Message}", e.Message);
		}

		return false;
	}

	/// <inheritdoc />
	public async Task<bool> AddParticipantsToMeetingAsync(string meetingId, MeetingParticipantRequest participantRequest,
		CancellationToken cancellationToken = default)
	{
		Guard.IsNotNullOrWhiteSpace(meetingId, MeetingIdParameter);
		Guard.IsNotNull(_authService.User?.UserId);
		// The guards run in order, so the first that fails decides the exception: id, then user,
		// then request.
		Guard.IsNotNull(participantRequest, nameof(participantRequest));

		try
		{
			HttpResponseMessage httpResponseMessage =
				await _httpClient.PostAsJsonAsync($"api/meetings/{meetingId}/participants", participantRequest, cancellationToken);

			return httpResponseMessage.IsSuccessStatusCode;
		}
		catch (Exception e)
		{
			_logger.LogWarning(e, "Error adding participants to the meeting: {Message}", e.Message);
		}
		return false;
	}

	/// <inheritdoc />
	public string? ParseIdFromMeetingLink(string meetingLink) =>
		meetingLink.ParseQueryParamValueFromUrl(MeetingIdParameter);
}
