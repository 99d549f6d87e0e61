/*
 * Holds the JS references for one annotation set's shared map: the map, its value-changed and
 * clear callbacks, and the per-user map contexts belonging to that set.
 */
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.Fluid;

internal class AnnotationSetSharedMapContext
{    
    public string? SetId { get; set; }
    public IJSObjectReference? SharedMap { get; set; } = null!;
    public IJSObjectReference? ValueChangedCallback { get; set; } = null!;
    public IJSObjectReference? ClearCallback { get; set; } = null!;
    /// <summary>
    /// Starts empty. The constructor does not fill it, so per-user contexts must be added
    /// afterwards.
    /// </summary>
    public List<AnnotationUserSharedMapContext> AnnotationUserSharedMapContexts { get; set; } = new();
    
    public AnnotationSetSharedMapContext(string setid, IJSObjectReference sharedmap, IJSObjectReference valuechangedcallback, IJSObjectReference clearcallback)
    {
        SetId = setid;        
        SharedMap = sharedmap;
        ValueChangedCallback = valuechangedcallback;        
        ClearCallback = clearcallback;
    }
}
