namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <param name="Bitrate">A positive integer that specifies the bitrate of an incoming media stream.</param>
/// <param name="CodecName">A String that specifies the MIME type of the codec a receiver uses to decode a media stream.</param>
/// <param name="FrameHeightReceived">A positive integer that specifies the total number of frames the RTCRtpReceiver object successfully received and decoded.</param>
/// <param name="FrameRateDecoded">A positive integer that specifies the total number of frames the RTCRtpReceiver object successfully received and decoded.</param>
/// <param name="FrameRateReceived">A positive integer that specifies the frames decoded by the RTCRtpReceiver object per second.</param>
/// <param name="FramesDecoded">A positive integer that specifies the total number decoded by the RTCRtpReceiver object.</param>
/// <param name="FramesDropped">A positive integer that specifies the total number of frames not rendered due to being corrupted or arriving late.</param>
/// <param name="FramesReceived">A positive integer that specifies the total number of frames the RTCRtpReceiver object successfully received and decoded.</param>
/// <param name="FrameWidthReceived">A positive integer that specifies the total number of frames the RTCRtpReceiver object successfully received and decoded.</param>
/// <param name="Id">A String that identifies media stream statistics. String consists of direction + _ + serial number, for example OutboundAudio_34.</param>
/// <param name="JitterBufferDelayInMs">A double that signifies how long it took to decode all the audio samples since they were received, in milliseconds.</param>
/// <param name="JitterInMs">A positive double that represents the delay variation of the MediaStreamTrack. It's measured in seconds and calculated as specified in [RFC3550, section 6.4.1].</param>
/// <param name="KeyFramesDecoded">A positive integer that specifies the total number of key frames, such as key frames in an MPEG encoded stream, that have been correctly decoded.</param>
/// <param name="LongestFreezeDurationInMs">A double that signifies the longest video freeze duration (in milliseconds) receiver endpoint received from sender for their DNC sessions for the audio input track the frame.</param>
/// <param name="Packets">An Int32 that identifies the media stream statistics.</param>
/// <param name="PacketsLost">A positive integer that specifies the count of packets lost.</param>
/// <param name="PacketsLostPerSecond">A positive integer that specifies lost packets per second.</param>
/// <param name="PacketPerSecond">An Int32 that identifies the media stream statistics.</param>
/// <param name="RttInMs">A double that signifies how long it takes a data packet to be sent plus the time it takes for an acknowledgment of that packet to be received, in milliseconds.</param>
/// <param name="StreamId">An Int32 that specifies the RTP stream ID.</param>
/// <param name="TotalFreezeDurationInMs">A double that signifies the total freeze duration (in milliseconds) in a session of Calling.V2.Events.MediaStatistics.TotalFreezeDurationInMs.</param>
/// <param name="TransportId">An Int32 that identifies the media transport and can be used to query transport properties like the DTLS or ICE state using RTCIceTransport.</param>
public record IncomingVideoMediaStats(int? Bitrate, string CodecName, int? FrameHeightReceived, double? FrameRateDecoded, double? FrameRateReceived, int? FramesDecoded, int? FramesDropped, int? FramesReceived, int? FrameWidthReceived, string Id, int? JitterBufferDelayInMs, int? JitterInMs, int? KeyFramesDecoded, int? LongestFreezeDurationInMs, int? Packets, int? PacketsLost, int? PacketsLostPerSecond, int? PacketPerSecond, int? RttInMs, int? StreamId, int? TotalFreezeDurationInMs, string TransportId);
