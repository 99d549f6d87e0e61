/*
 * Shows a card for a call that is still connecting. It contains the current call state followed by
 * "...", and a red circular button labelled Cancel that hangs up. Both come from the connecting
 * view model, which OnInitialized sets as the binding context. The state text and the button's
 * enabled state are re-read from that view model on each render.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Connecting;

public class OutgoingCallCard : NowComponent, IDisposable
{
    /// <summary>
    /// SVG path markup given as the Icon of the hang-up CircularButton.
    /// </summary>
    private const string HangUpIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.01 15.38c-1.23 0-2.42-.2-3.53-.56-.35-.12-.74-.03-1.01.24l-1.57 1.97c-2.83-1.35-5.48-3.9-6.89-6.83l1.95-1.66c.27-.28.35-.67.24-1.02-.37-1.11-.56-2.3-.56-3.53 0-.54-.45-.99-.99-.99H4.19C3.65 3 3 3.24 3 3.99 3 13.28 10.73 21 20.01 21c.71 0 .99-.63.99-1.18v-3.45c0-.54-.45-.99-.99-.99z\"/>";

    [Inject]
    private IConnectingViewModel connectingViewModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddComponentParameter(2, "Elevation", 5);
        builder.AddComponentParameter(3, "Class", "pb-2 mb-5");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardContent>(5);
            cardBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<MudText>(7);
                contentBuilder.AddComponentParameter(8, "id", BuildId("callState"));
                contentBuilder.AddComponentParameter(9, "Typo", Typo.body2);
                contentBuilder.AddComponentParameter(10, "Class", "mt-3");
                contentBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    // Converts the view model's call state to display text through
                    // CallStateUtility, then appends an ellipsis to show the call is in progress.
                    textBuilder.AddContent(12, CallStateUtility.GetCallStateDisplayString(connectingViewModel.CallState));
                    textBuilder.AddContent(13, "...");
                }));
                contentBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
            cardBuilder.AddMarkupContent(14, "\r\n    ");
            cardBuilder.OpenComponent<MudCardActions>(15);
            cardBuilder.AddComponentParameter(16, "Style", "justify-content:center");
            cardBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(actionsBuilder =>
            {
                actionsBuilder.OpenComponent<MudStack>(18);
                actionsBuilder.AddComponentParameter(19, "AlignItems", AlignItems.Center);
                actionsBuilder.AddComponentParameter(20, "Spacing", 1);
                actionsBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(stackBuilder =>
                {
                    stackBuilder.OpenComponent<CircularButton>(22);
                    stackBuilder.AddComponentParameter(23, "Id", BuildId("hangUpBtn"));
                    stackBuilder.AddComponentParameter(24, "Type", CircularButtonType.ToolbarRed);
                    stackBuilder.AddComponentParameter(25, "Icon", HangUpIcon);
                    // The button is disabled whenever the hang-up command reports it cannot run.
                    // This value is read only during render, so it updates on the next re-render.
                    stackBuilder.AddComponentParameter(26, "IsDisabled", !connectingViewModel.HangupCallCommand.CanExecute(null));
                    // Runs the hang-up command synchronously with a null argument. The lambda does
                    // not check CanExecute again at click time.
                    stackBuilder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => connectingViewModel.HangupCallCommand.Execute(null)));
                    stackBuilder.CloseComponent();
                    stackBuilder.AddMarkupContent(28, "\r\n            ");
                    stackBuilder.OpenComponent<MudText>(29);
                    stackBuilder.AddComponentParameter(30, "Typo", Typo.body2);
                    stackBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(32, Strings.Cancel);
                    }));
                    stackBuilder.CloseComponent();
                }));
                actionsBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sets up tracking under call/connecting/outgoingCallCard and binds the component to the
    /// connecting view model.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("call", "connecting", "outgoingCallCard");
        SetBindingContext(connectingViewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }
}
