/*
 * Immutable records of outgoing video statistics in which every count and rate is nullable, so a
 * missing reading stays null rather than becoming zero. Screen-share statistics reuse the same
 * shape through a derived record.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public record OutgoingScreenShareMediaStats : OutgoingVideoMediaStats
{
	/// <summary>
	/// Passes all twenty values to the base record unchanged and adds no members. Record equality
	/// still compares the runtime type, so a screen-share instance never equals a plain video
	/// instance with identical values.
	/// </summary>
	public OutgoingScreenShareMediaStats(
		int? Bitrate,
		string CodecName,
		int? FrameHeightInput,
		int? FrameHeightSent,
		double? FrameRateEncoded,
		double? FrameRateInput,
		double? FrameRateSent,
		int? FramesEncoded,
		int? FramesSent,
		int? FrameWidthInput,
		int? FrameWidthSent,
		string Id,
		int? JitterInMs,
		int? KeyFramesEncoded,
		int? Packets,
		int? PacketsLost,
		int? PacketsLostPerSecond,
		int? PacketPerSecond,
		int? RttInMs,
		string TransportId)
		: base(
			Bitrate,
			CodecName,
			FrameHeightInput,
			FrameHeightSent,
			FrameRateEncoded,
			FrameRateInput,
			FrameRateSent,
			FramesEncoded,
			FramesSent,
			FrameWidthInput,
			FrameWidthSent,
			Id,
			JitterInMs,
			KeyFramesEncoded,
			Packets,
			PacketsLost,
			PacketsLostPerSecond,
			PacketPerSecond,
			RttInMs,
			TransportId)
	{
	}
}

public record OutgoingVideoMediaStats(
	int? Bitrate,
	string CodecName,
	int? FrameHeightInput,
	int? FrameHeightSent,
	double? FrameRateEncoded,
	double? FrameRateInput,
	double? FrameRateSent,
	int? FramesEncoded,
	int? FramesSent,
	int? FrameWidthInput,
	int? FrameWidthSent,
	string Id,
	int? JitterInMs,
	int? KeyFramesEncoded,
	int? Packets,
	int? PacketsLost,
	int? PacketsLostPerSecond,
	int? PacketPerSecond,
	int? RttInMs,
	string TransportId);
