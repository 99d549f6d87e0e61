/*
 * Groups one sample of media statistics into seven lists, one per stream category plus transport;
 * one constructor leaves all lists empty, the other takes the caller's lists.
 */
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public class MediaStatsReportSample
{
    /// <summary>
    /// The list starts empty, so a category with no streams can be enumerated without a null check.
    /// </summary>
    public List<IncomingAudioMediaStats> IncomingAudioMediaStats { get; set; } = new();

    public List<IncomingScreenShareMediaStats> IncomingScreenShareMediaStats { get; set; } = new();

    public List<IncomingVideoMediaStats> IncomingVideoMediaStats { get; set; } = new();

    public List<OutgoingAudioMediaStats> OutgoingAudioMediaStats { get; set; } = new();

    public List<OutgoingScreenShareMediaStats> OutgoingScreenShareMediaStats { get; set; } = new();

    public List<OutgoingVideoMediaStats> OutgoingVideoMediaStats { get; set; } = new();

    public List<TransportMediaStats> TransportMediaStats { get; set; } = new();

	/// <summary>
	/// Leaves every list at its empty initializer.
	/// </summary>
	public MediaStatsReportSample()
	{
	}

	public MediaStatsReportSample(
		List<IncomingAudioMediaStats> incomingAudioMediaStats,
		List<IncomingScreenShareMediaStats> incomingScreenShareMediaStats,
		List<IncomingVideoMediaStats> incomingVideoMediaStats,
		List<OutgoingAudioMediaStats> outgoingAudioMediaStats,
		List<OutgoingScreenShareMediaStats> outgoingScreenShareMediaStats,
		List<OutgoingVideoMediaStats> outgoingVideoMediaStats,
		List<TransportMediaStats> transportMediaStats)
	{
		// Initializers run first and are then replaced by the caller's references; a null argument
		// leaves that property null, and later changes to a passed list show through here.
		IncomingAudioMediaStats = incomingAudioMediaStats;
		IncomingScreenShareMediaStats = incomingScreenShareMediaStats;
		IncomingVideoMediaStats = incomingVideoMediaStats;
		OutgoingAudioMediaStats = outgoingAudioMediaStats;
		OutgoingScreenShareMediaStats = outgoingScreenShareMediaStats;
		OutgoingVideoMediaStats = outgoingVideoMediaStats;
		TransportMediaStats = transportMediaStats;
	}
}
