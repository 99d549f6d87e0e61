/*
 * Contract for posting a batch of call events in one request, returning a CallingEventApiResult
 * typed with string.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.CallEvents;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface ICallingEventWebProvider
{
    Task<CallingEventApiResult<string>> CreateCallEventsAsync(List<CallEvent> callEvents);
}
