using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

/// <summary>
/// A component to enable progress indicator animations to be hidden in Maui.  If we don't do this, then on Android we see a 
/// visible spinner with no animations
/// </summary>
public partial class HiddenSpinner : ComponentBase
{
    
}
