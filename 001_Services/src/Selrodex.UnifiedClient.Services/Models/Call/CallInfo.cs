using Selrodex.UnifiedClient.Services.Models.Meetings;

namespace Selrodex.UnifiedClient.Services.Models.Call
{
    public record CallInfo(string CallId, Meeting Meeting, bool IsIncoming, string Topic = "", object? Context = null, string CallerId = "")
    {
        /// <summary>
        /// The Meeting ID from the Meeting associated with this call (if there is one).
        /// </summary>
        public string MeetingId => !string.IsNullOrEmpty(this.Meeting?.Id) ? this.Meeting?.Id! : string.Empty;
    }
}
