namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <param name="AudioOutputLevel">An Int32 between 0 and 3276 that specifies the audio output level.</param>
/// <param name="Bitrate">An Int32 that specifies the bitrate of an media stream.</param>
/// <param name="CodecName">A String that specifies the MIME type of the codec a receiver uses to decode a media stream.</param>
/// <param name="Id">A String that identifies media stream statistics. String consists of direction + _ + serial number, for example OutboundAudio_34.</param>
/// <param name="JitterInMs">A positive double that represents the delay variation of the MediaStreamTrack. It's measured in seconds and calculated as specified in [RFC3550] section 6.4.1.</param>
/// <param name="Packets">An Int32 that identifies the media stream statistics.</param>
/// <param name="PacketsLost">A positive integer that specifies the count of packets lost.</param>
/// <param name="PacketsLostPerSecond">A positive integer that specifies lost packets per second.</param>
/// <param name="PacketsPerSecond">There is no description available</param>
/// <param name="RttInMs">A double that signifies how long it takes a data packet to be sent plus the time it takes for an acknowledgment of that packet to be received, in milliseconds.</param>
/// <param name="TransportId">An Int32 that identifies the media transport and can be used to query transport properties like the DTLS or ICE state using RTCIceTransport.</param>
public record OutgoingAudioMediaStats(int? AudioOutputLevel, int? Bitrate, string CodecName, string Id, int? JitterInMs, int? Packets, int? PacketsLost, int? PacketsLostPerSecond, int? PacketsPerSecond, int? RttInMs, string TransportId);
