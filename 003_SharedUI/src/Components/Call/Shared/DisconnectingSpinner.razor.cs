using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
public partial class DisconnectingSpinner : NowComponent
{
}
