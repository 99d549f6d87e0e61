/*
 * Holds a single settable MorePages flag and no other state or behavior.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat
{
    public class ChatPreviousPageRequest
    {
        public bool MorePages { get; set; }
    }
}
