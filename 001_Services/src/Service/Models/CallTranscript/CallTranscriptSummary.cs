using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrodex.UnifiedClient.Services.Models.CallTranscript
{
	/// <summary>
	/// Highlights and action items extracted as a summary from the call transcript.
	/// </summary>
	public readonly record struct CallTranscriptSummary(string CallId, List<string> Summary, DateTimeOffset LastModified)
	{
	}
}
