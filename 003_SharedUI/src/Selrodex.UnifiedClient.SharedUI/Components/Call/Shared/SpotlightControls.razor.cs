using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

public class SpotlightControls : NowComponent, IDisposable
{

    #region Properties
    /// <summary>
    /// The current participant stream info. The binding context for this component.
    /// </summary>
    [Parameter]
    public ParticipantStreamInfo? ParticipantStreamInfo { get; set; }

    /// <summary>
    /// True if the component should render as buttons, false if the alternate rendition as menu items is to be used.
    /// </summary>
    [Parameter]
    public bool IsButton { get; set; }
    #endregion Properties

    #region Injected

    [Inject]
    private IActivityMonitor activityMonitor { get; set; } = default!; // This will always be resolved by the framework as long as it is registered in DI.

    [Inject]
    private ICallSpotlightViewModel callSpotlightViewModel { get; set; } = default!; // This will always be resolved by the framework as long as it is registered in DI.

    #endregion Injected

    /// <summary>
    /// Renders the spotlight toggle either as a circular button or as a menu item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ParticipantStreamInfo is null)
        {
            return;
        }

        if (IsButton)
        {
            builder.OpenComponent<Selrodex.UnifiedClient.SharedUI.Shared.CircularButton>(0);
            builder.AddComponentParameter(1, "Id", BuildId("toggleSpotlightBtn"));
            builder.AddComponentParameter(2, "Type", Selrodex.UnifiedClient.SharedUI.Shared.CircularButtonType.Overlay);
            builder.AddComponentParameter(3, "Icon", Icons.Material.Filled.PushPin);
            builder.AddComponentParameter(4, "IsActive", ParticipantStreamInfo.IsSpotlighted);
            builder.AddComponentParameter(5, "IsActivityAware", true);
            builder.AddComponentParameter(6, "Tooltip", ParticipantStreamInfo.IsSpotlighted ? Strings.Unpin : Strings.Pin);
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSpotlightedParticipant));
            builder.AddComponentParameter(8, "IsDisabled", !CanSpotlight());
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudMenuItem>(9);
        builder.AddComponentParameter(10, "id", BuildId("toggleSpotlightMenuItem"));
        builder.AddComponentParameter(11, "Icon", Icons.Material.Filled.PushPin);
        builder.AddComponentParameter(12, "Class", ParticipantStreamInfo.IsSpotlighted ? "unpin-menu-item-rotate-90" : string.Empty);
        builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSpotlightedParticipant));
        builder.AddComponentParameter(14, "Disabled", !CanSpotlight());
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
            content.AddContent(16, ParticipantStreamInfo?.IsSpotlighted == true ? Strings.Unpin : Strings.Pin)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The place where the post-construction logic of the instance is performed.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("call", "shared", "spotlightControls");
        SetBindingContext(callSpotlightViewModel);
    }

    #region IDisposable

    /// <summary>
    /// To support proper disposal.
    /// </summary>
    public new void Dispose() => base.Dispose();
    #endregion IDisposable

    /// <summary>
    /// Toggles spotlight mode for the currently selected <see cref="ParticipantStreamInfo"/>.
    /// </summary>
    private void ToggleSpotlightedParticipant()
    {
        if (ParticipantStreamInfo != null)
        {
            if (ParticipantStreamInfo.IsSpotlighted)
            {
                StopSpotlight();
            }
            else
            {
                StartSpotlight();
            }
        }
    }

    /// <summary>
    /// Starts spotlight mode for the currently selected <see cref="ParticipantStreamInfo"/>.
    /// </summary>
    private void StartSpotlight()
    {
        if (ParticipantStreamInfo is not null)
        {
            if (ParticipantStreamInfo.IsLocal)
            {
                StartLocalSpotlight();
            }
            else
            {
                StartRemoteSpotlight();
            }
        }
    }

    /// <summary>
    /// Stops spotlight mode for the currently selected <see cref="ParticipantStreamInfo"/>.
    /// </summary>
    private void StopSpotlight()
    {
        if (ParticipantStreamInfo is not null)
        {
            if (ParticipantStreamInfo.SpotlightedImage is not null)
            {
                StopImageSpotlight();
            }
            else if (ParticipantStreamInfo.IsLocal)
            {
                StopLocalSpotlight();
            }
            else
            {
                StopRemoteSpotlight();
            }
        }
    }

    /// <summary>
    /// Starts local spotlight mode.
    /// </summary>
    private void StartLocalSpotlight() => callSpotlightViewModel.StartLocalSpotlightCommand.Execute(null);

    /// <summary>
    /// Stops local spotlight mode.
    /// </summary>
    private void StopLocalSpotlight() => callSpotlightViewModel.StopLocalSpotlightCommand.Execute(null);

    /// <summary>
    /// Starts remote spotlight mode with the currently selected <see cref="ParticipantStreamInfo"/>.
    /// </summary>
    private void StartRemoteSpotlight() => callSpotlightViewModel.StartRemoteSpotlightCommand.Execute(new(ParticipantStreamInfo?.UserId ?? string.Empty));

    /// <summary>
    /// Stops remote spotlight mode with the currently selected <see cref="ParticipantStreamInfo"/>.
    /// </summary>
    private void StopRemoteSpotlight() => callSpotlightViewModel.StopRemoteSpotlightCommand.Execute(new(ParticipantStreamInfo?.UserId ?? string.Empty));

    /// <summary>
    /// Stops image spotlight mode with the currently selected <see cref="ParticipantStreamInfo"/>.
    /// </summary>
    private void StopImageSpotlight() => callSpotlightViewModel.StopImageSpotlightCommand.Execute(new(ParticipantStreamInfo?.SpotlightedImage?.SpotlightId ?? string.Empty));

    /// <summary>
    /// Returns true if the <see cref="ParticipantStreamInfo"/> can enter spotlight mode, false otherwise.
    /// </summary>
    /// <returns>True if the specified card video tile can enter spotlight mode, false otherwise.</returns>
    private bool CanSpotlight()
    {
        if ( ParticipantStreamInfo is null )
        {
            return false;
        }

        if (!ParticipantStreamInfo.IsSpotlightedImage)
        {
            if (!ParticipantStreamInfo.IsLocal)
            {
                return CanRemoteSpotlight();
            }
            
            if (!CanLocalSpotlight())
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Returns true if the local card is allowed to enter local spotlight mode, false otherwise.
    /// </summary>
    /// <returns>True if the local card is allowed to enter local spotlight mode, false otherwise.</returns>
    private bool CanLocalSpotlight() => callSpotlightViewModel.StartLocalSpotlightCommand.CanExecute(null);

    /// <summary>
    /// Returns true if any card is allowed to enter remote spotlight mode, false otherwise.
    /// </summary>
    /// <returns>True if any card is allowed to enter remote spotlight mode, false otherwise.</returns>
    private bool CanRemoteSpotlight() => callSpotlightViewModel.StartRemoteSpotlightCommand.CanExecute(new(ParticipantStreamInfo?.UserId ?? string.Empty));
}
