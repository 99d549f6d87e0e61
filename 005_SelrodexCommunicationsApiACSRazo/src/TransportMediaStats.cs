/*
 * Connection-level statistics: available bitrates in each direction and round-trip time, each
 * nullable.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public record TransportMediaStats(
	int? AvailableIncomingBitrate,
	int? AvailableOutgoingBitrate,
	string Id,
	int? RttInMs);
