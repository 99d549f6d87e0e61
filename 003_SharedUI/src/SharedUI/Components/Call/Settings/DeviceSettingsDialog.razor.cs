/*
 * Hosts the device settings panel inside a fixed-width MudBlazor dialog with the camera preview
 * switched on, and adds a single Close button. The button closes the dialog through the cascaded
 * dialog instance with an Ok result carrying true. Tracking uses the same call/settings path shape
 * as the panel it wraps.
 */
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;

public class DeviceSettingsDialog : NowComponent
{
	/// <summary>
	/// Cascaded by MudBlazor when this component is shown as a dialog; it stays null when the
	/// component is rendered anywhere else.
	/// </summary>
	[CascadingParameter]
	private MudDialogInstance MudDialog { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MudDialog>(0);
		__builder.AddComponentParameter(1, "id", (object)BuildId(""));
		__builder.AddComponentParameter(2, "Style", (object)"width: 400px; border-radius: 4px");
		__builder.AddAttribute(3, "DialogContent", (RenderFragment)delegate(RenderTreeBuilder __builder2)
		{
			__builder2.OpenComponent<DeviceSettings>(4);
			// Always true here, so opening settings as a dialog always shows the live camera
			// preview.
			__builder2.AddComponentParameter(5, "ShowCameraPreview", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
			__builder2.CloseComponent();
		});
		__builder.AddAttribute(6, "DialogActions", (RenderFragment)delegate(RenderTreeBuilder __builder2)
		{
			__builder2.OpenComponent<MudButton>(7);
			__builder2.AddComponentParameter(8, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
			__builder2.AddComponentParameter(9, "Style", (object)"color:white; background-color:#1976D2; height: 36px; width: 151.5px; border-radius: 4px");
			__builder2.AddComponentParameter(10, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Submit))));
			__builder2.AddAttribute(11, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
			{
				__builder3.AddContent(12, Strings.Close);
			});
			__builder2.CloseComponent();
		});
		__builder.CloseComponent();
	}

	private void Submit()
	{
		// Code awaiting the dialog sees a result that is not canceled and carries true as data.
		// The null check makes the click do nothing when no dialog instance was cascaded.
		MudDialog?.Close(DialogResult.Ok(true));
	}

	protected override void OnInitialized()
	{
		InitializeTracking("call", new string[] { "settings", "deviceSettingsDialog" });
	}
}
