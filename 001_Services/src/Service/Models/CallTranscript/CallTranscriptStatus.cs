/*
 * Records whether a call's transcript exists and when it was last modified.
 */
using System;

namespace Selrodex.UnifiedClient.Services.Models.CallTranscript
{
	public readonly record struct CallTranscriptStatus(string CallId, bool Exists, DateTimeOffset LastModified)
	{
	}
}
