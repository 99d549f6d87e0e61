/*
 * Defines immutable records for incoming media statistics per stream; the screen-share record
 * takes the video record's full field set by forwarding every constructor argument to it.
 */
using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Each positional parameter becomes an init-only property, and equality compares all values;
/// nullable metrics keep an absent value distinct from zero.
/// </summary>
public record IncomingAudioMediaStats(
	int? AudioOutputLevel,
	int? Bitrate,
	string CodecName,
	double? HealedRatio,
	string Id,
	int? JitterBufferDelayInMs,
	int? JitterInMs,
	int? Packets,
	int? PacketsLost,
	int? PacketsLostPerSecond,
	int? PacketsPerSecond,
	int? RttInMs,
	string TransportId
);

public record IncomingScreenShareMediaStats : IncomingVideoMediaStats, IEquatable<IncomingScreenShareMediaStats>
{
	/// <summary>
	/// Arguments go to the base in matching order; because many are int?, a misordered pair would
	/// still compile and silently swap values.
	/// </summary>
	public IncomingScreenShareMediaStats(int? Bitrate, string CodecName, int? FrameHeightReceived,
		double? FrameRateDecoded, double? FrameRateReceived, int? FramesDecoded, int? FramesDropped,
		int? FramesReceived, int? FrameWidthReceived, string Id, int? JitterBufferDelayInMs,
		int? JitterInMs, int? KeyFramesDecoded, int? LongestFreezeDurationInMs, int? Packets,
		int? PacketsLost, int? PacketsLostPerSecond, int? PacketPerSecond, int? RttInMs, int? StreamId,
		int? TotalFreezeDurationInMs, string TransportId)
		: base(Bitrate, CodecName, FrameHeightReceived, FrameRateDecoded, FrameRateReceived,
			FramesDecoded, FramesDropped, FramesReceived, FrameWidthReceived, Id,
			JitterBufferDelayInMs, JitterInMs, KeyFramesDecoded, LongestFreezeDurationInMs,
			Packets, PacketsLost, PacketsLostPerSecond, PacketPerSecond, RttInMs,
			StreamId, TotalFreezeDurationInMs, TransportId)
	{
	}
}
