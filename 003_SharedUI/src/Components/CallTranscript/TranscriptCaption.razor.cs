/*
 * Renders one optional transcript caption and only registers tracking under callTranscript/caption
 * on initialization.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Models.CallTranscript;
using MudBlazor;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallTranscript;

public partial class TranscriptCaption : NowComponent
{
    [Parameter]
    public CallTranscriptCaption? Caption { get; set; }
    
    protected override void OnInitialized()
    {
        InitializeTracking("callTranscript", "caption");
    }
}
