using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;

namespace Selrodex.UnifiedClient.SharedUI.Pages {
    [Authorize]
    [Layout(typeof(DefaultLayout))]
    public partial class _Imports : ComponentBase
    {
    }
}
