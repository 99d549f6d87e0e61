/*
 * Sets the browser tab title to the white-label app name followed by Title. It also draws a
 * centred heading row with Title in h4 style and optional ChildContent after a spacer.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.WhiteLabelling;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class PageHeader : NowComponent
{
	[Parameter] public RenderFragment? ChildContent { get; set; }
	[Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
		{
			// With Title "Settings", the tab title is the app name, then " - ", then "Settings".
			title.AddContent(2, WhiteLabelling.WhiteLabelling.AppName);
			title.AddContent(3, " - ");
			title.AddContent(4, Title);
		}));
		builder.CloseComponent();

		builder.OpenComponent<MudStack>(5);
		builder.AddAttribute(6, "AlignItems", (AlignItems?)AlignItems.Center);
		builder.AddAttribute(7, "Justify", (Justify?)Justify.Center);
		builder.AddAttribute(8, "Row", true);
		builder.AddAttribute(9, "Spacing", 3);
		builder.AddAttribute(10, "Class", "mb-4");
		builder.AddAttribute(11, "ChildContent", (RenderFragment)(stack =>
		{
			stack.OpenComponent<MudText>(12);
			stack.AddAttribute(13, "Typo", Typo.h4);
			stack.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, Title)));
			stack.CloseComponent();
			// The spacer takes up the free space in the row, which pushes ChildContent, such as
			// action buttons, to the far end. When ChildContent is null, nothing follows it.
			stack.OpenComponent<MudSpacer>(16);
			stack.CloseComponent();
			if (ChildContent != null)
			{
				stack.AddContent(17, ChildContent);
			}
		}));
		builder.CloseComponent();
	}

	protected override void OnInitialized()
    {
	    InitializeTracking("shared", new[] { "pageHeader" });
	}
}
