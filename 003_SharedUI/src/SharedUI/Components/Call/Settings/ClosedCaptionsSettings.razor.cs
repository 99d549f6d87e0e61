/*
 * Renders the closed-caption settings panel from an injected view model. A caption language picker
 * appears only when the view model lists at least one supported caption language. A
 * spoken-language picker, with a read-only line naming the current spoken language, appears only
 * when the custom captions flag is set. Both checks are read on every render, so the panel follows
 * the view model each time it rerenders. OnInitialized sets up tracking and binds the view model
 * before the first render, and Dispose defers to the base component.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;

public class ClosedCaptionsSettings : NowComponent, IDisposable
{
	/// <summary>
	/// Blazor fills injected properties before OnInitialized runs, so the initialization and render
	/// code read it directly.
	/// </summary>
	[Inject]
	private IClosedCaptionsCallSettingsViewModel _closedCaptionsViewModel { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MudPaper>(0);
		__builder.AddComponentParameter(1, "Class", (object)"px-4");
		__builder.AddComponentParameter(2, "Elevation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(0));
		__builder.AddAttribute(3, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder2)
		{
			__builder2.OpenComponent<MudStack>(4);
			__builder2.AddComponentParameter(5, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(4));
			__builder2.AddComponentParameter(6, "Class", (object)"mt-4");
			__builder2.AddAttribute(7, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
			{
				// Evaluated on every render. With an empty language list the whole caption
				// language block is left out rather than shown empty.
				if (_closedCaptionsViewModel.SupportedCaptionLanguages.Any())
				{
					__builder3.OpenComponent<MudStack>(8);
					__builder3.AddComponentParameter(9, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(1));
					__builder3.AddAttribute(10, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
					{
						__builder4.OpenComponent<CaptionLanguageSelect>(11);
						__builder4.CloseComponent();
					});
					__builder3.CloseComponent();
				}
				// Independent of the check above, so either block, both, or neither can appear.
				if (_closedCaptionsViewModel.IsCustomClosedCaptionsFeatureEnabled)
				{
					__builder3.OpenComponent<MudStack>(12);
					__builder3.AddComponentParameter(13, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(1));
					__builder3.AddAttribute(14, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
					{
						__builder4.OpenComponent<LocalSpokenLanguageSelect>(15);
						__builder4.CloseComponent();
						__builder4.AddMarkupContent(16, "\r\n                ");
						__builder4.OpenComponent<MudStack>(17);
						__builder4.AddComponentParameter(18, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(1));
						__builder4.AddComponentParameter(19, "AlignItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AlignItems?>((AlignItems?)MudBlazor.AlignItems.Start));
						__builder4.AddAttribute(20, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder5)
						{
							__builder5.OpenComponent<MudText>(21);
							__builder5.AddComponentParameter(22, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Typo>(Typo.body2));
							__builder5.AddAttribute(23, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
							{
								// The label text and its trailing colon go into one MudText; the
								// next MudText holds the value in bold beneath it.
								__builder6.AddContent(24, Strings.PerUserSpokenLanguageSettingTooltip);
								__builder6.AddContent(25, ":");
							});
							__builder5.CloseComponent();
							__builder5.AddMarkupContent(26, "\r\n                    ");
							__builder5.OpenComponent<MudText>(27);
							__builder5.AddComponentParameter(28, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Typo>(Typo.body2));
							__builder5.AddAttribute(29, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
							{
								__builder6.OpenElement(30, "b");
								// The stored language code is turned into a display string by
								// LanguageStrings, and whatever that lookup returns is shown as
								// is.
								__builder6.AddContent(31, LanguageStrings.GetStringResourceForLanguageCode(_closedCaptionsViewModel.SpokenLanguage));
								__builder6.CloseElement();
							});
							__builder5.CloseComponent();
						});
						__builder4.CloseComponent();
					});
					__builder3.CloseComponent();
				}
			});
			__builder2.CloseComponent();
		});
		__builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		// Keyed by the "call" area and a settings path; the device panel and dialog use the same
		// shape with their own last segment.
		InitializeTracking("call", new string[] { "settings", "closedCaptionsSettings" });
		// Done in OnInitialized so the binding is in place before the first BuildRenderTree call.
		SetBindingContext(_closedCaptionsViewModel);
	}

	public void Dispose()
	{
		// Only defers to the base; this panel holds nothing of its own to release.
		base.Dispose();
	}

	/// <summary>
	/// A null value becomes an empty string before the caption language command runs, so the
	/// command never receives null.
	/// </summary>
	private async Task OnCaptionLanguageValueChanged(string value)
	{
		await _closedCaptionsViewModel.SetCaptionLanguageCommand.ExecuteAsync(value ?? string.Empty);
	}
}
