/*
 * Event argument types that pair a request with its requester's id: one holds a
 * LocalRecordingRequest, the other an enable flag. All values are set only in the constructors.
 */
using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public class LocalRecordingRequestReceivedEventArgs
{
	public LocalRecordingRequest LocalRecordingRequest { get; }

	public string RequesterId { get; }

	public LocalRecordingRequestReceivedEventArgs(
		LocalRecordingRequest localRecordingRequest,
		string requesterId)
	{
		LocalRecordingRequest = localRecordingRequest;
		RequesterId = requesterId;
	}
}

/// <summary>
/// Every capture flag defaults to false, so a request built with just its type asks for none of
/// them.
/// </summary>
public readonly record struct LocalRecordingRequest(
	LocalRecordingRequestType RequestType,
	bool LocalAudio = false,
	bool RemoteAudio = false,
	bool ScreenShare = false);

public class EnableRequestReceivedEventArgs : EventArgs
{
	public bool Enable { get; }

	public string RequesterId { get; }

	public EnableRequestReceivedEventArgs(bool isEnable, string requesterId)
	{
		Enable = isEnable;
		RequesterId = requesterId;
	}
}
