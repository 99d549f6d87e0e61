/*
 * Holds the JS references for one user's annotation shared map, together with its value-changed
 * and clear callbacks. It mirrors the set-level context.
 */
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.Fluid;

internal class AnnotationUserSharedMapContext
{
    /// <summary>
    /// The empty default is always replaced by the constructor argument.
    /// </summary>
    public string? UserId { get; set; } = "";
    public IJSObjectReference? SharedMap { get; set; } = null!;
    public IJSObjectReference? ValueChangedCallback { get; set; } = null!;
    public IJSObjectReference? ClearCallback { get; set; } = null!;

    public AnnotationUserSharedMapContext(string userid, IJSObjectReference sharedmap, IJSObjectReference valuechangedcallback, IJSObjectReference clearcallback)
    {
        UserId = userid;        
        SharedMap = sharedmap;        
        ValueChangedCallback = valuechangedcallback;        
        ClearCallback = clearcallback;
    }
}
