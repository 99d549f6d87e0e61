using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout;

/// <summary>
///     The participant card control for a floating featured participant.
/// </summary>
public class FloatingParticipantCard : NowComponent
{
    #region Private Members

    /// <summary>
    ///     The scope attribute of the component's stylesheet.
    /// </summary>
    private const string CssScope = "b-wl1w7xe297";

    #endregion

    #region Parameters

    /// <summary>
    ///     A single featured participant that will be displayed.
    /// </summary>
    [Parameter]
    public ParticipantStreamInfo? FeaturedParticipant { get; set; }

    #endregion

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (FeaturedParticipant is not null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "floating");
            builder.AddAttribute(2, CssScope);
            builder.OpenComponent<ParticipantCard>(3);
            builder.AddComponentParameter(4, "ParticipantStreamInfo", FeaturedParticipant);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    #endregion

    #region Private Methods

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "gridLayout", "floatingParticipantCard" });
    }

    #endregion
}
