using Selrodex.UnifiedClient.Services.Models.Chat;
using System;

namespace Selrodex.UnifiedClient.ViewModels.Models.CallTranscript
{
    public class CallTranscriptCaption
    {
        public string Message { get; set; }
        public string SenderName { get; set; }
        public DateTime DateTimeReceived { get; set; }
    }
}
