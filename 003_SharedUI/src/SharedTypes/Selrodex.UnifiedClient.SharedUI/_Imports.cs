using global::Microsoft.AspNetCore.Authorization;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Authorization;
using global::Microsoft.AspNetCore.Components.Forms;
using global::Microsoft.AspNetCore.Components.Routing;
using global::Microsoft.AspNetCore.Components.Web;
using global::Microsoft.JSInterop;
using global::MudBlazor;
using global::Syncfusion.Blazor;

namespace Selrodex.UnifiedClient.SharedUI;

public partial class _Imports : ComponentBase
{
}
