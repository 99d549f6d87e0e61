/*
 * Renders the Ida dashboard: a header followed by nested AuthorizeView checks that decide which of
 * two tools the user sees. Users who meet the PowerBI policy and also have the CURATOR role with
 * the IdaFeedback policy get tabs for content curation and analytics. PowerBI alone gives only the
 * analytics view, and CURATOR with IdaFeedback alone gives only content curation. Anyone else sees
 * just the header. Reaching the page at all requires the USER role and the Ida policy.
 */
using System;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Ida;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[Authorize(Roles = "USER", Policy = "Ida")]
[Layout(typeof(Layouts.DefaultLayout))]
[Route("/idadashboard")]
public class IdaDashboard : NowComponent, IDisposable
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageHeader>(0);
		builder.AddComponentParameter(1, "Title", Strings.IdaDashboard);
		builder.CloseComponent();

		// The outer check splits on the PowerBI policy. Each branch then tests the CURATOR role
		// together with the IdaFeedback policy, and AuthorizeView requires both to pass.
		builder.OpenComponent<AuthorizeView>(3);
		builder.AddComponentParameter(4, "Policy", "PowerBI");
		builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(powerBiState => powerBiBuilder =>
		{
			powerBiBuilder.OpenComponent<AuthorizeView>(6);
			powerBiBuilder.AddComponentParameter(7, "Roles", "CURATOR");
			powerBiBuilder.AddComponentParameter(8, "Policy", "IdaFeedback");
			powerBiBuilder.AddAttribute(9, "Authorized", (RenderFragment<AuthenticationState>)(curatorState => curatorBuilder =>
			{
				curatorBuilder.OpenComponent<MudTabs>(10);
				// Keeps both panels rendered when switching tabs, so each view keeps its state.
				curatorBuilder.AddComponentParameter(11, "KeepPanelsAlive", true);
				curatorBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(tabsBuilder =>
				{
					// These views repeat checks the enclosing views have already passed in this
					// branch, so both tabs appear.
					tabsBuilder.OpenComponent<AuthorizeView>(13);
					tabsBuilder.AddComponentParameter(14, "Roles", "CURATOR");
					tabsBuilder.AddComponentParameter(15, "Policy", "IdaFeedback");
					tabsBuilder.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)(contentState => contentBuilder =>
					{
						contentBuilder.OpenComponent<MudTabPanel>(17);
						contentBuilder.AddComponentParameter(18, "Text", Strings.Content);
						contentBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(contentPanelBuilder =>
						{
							contentPanelBuilder.OpenComponent<IdaContentCuration>(20);
							contentPanelBuilder.CloseComponent();
						}));
						contentBuilder.CloseComponent();
					}));
					tabsBuilder.CloseComponent();

					tabsBuilder.OpenComponent<AuthorizeView>(22);
					tabsBuilder.AddComponentParameter(23, "Policy", "PowerBI");
					tabsBuilder.AddAttribute(24, "Authorized", (RenderFragment<AuthenticationState>)(analyticsState => analyticsBuilder =>
					{
						analyticsBuilder.OpenComponent<MudTabPanel>(25);
						analyticsBuilder.AddComponentParameter(26, "Text", Strings.Analytics);
						analyticsBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(analyticsPanelBuilder =>
						{
							analyticsPanelBuilder.OpenComponent<IdaAnalytics>(28);
							analyticsPanelBuilder.CloseComponent();
						}));
						analyticsBuilder.CloseComponent();
					}));
					tabsBuilder.CloseComponent();
				}));
				curatorBuilder.CloseComponent();
			}));
			// A PowerBI user without curator rights gets the analytics view directly, with no tab
			// strip.
			powerBiBuilder.AddAttribute(29, "NotAuthorized", (RenderFragment<AuthenticationState>)(notCuratorState => notCuratorBuilder =>
			{
				notCuratorBuilder.OpenComponent<IdaAnalytics>(30);
				notCuratorBuilder.CloseComponent();
			}));
			powerBiBuilder.CloseComponent();
		}));
		builder.AddAttribute(31, "NotAuthorized", (RenderFragment<AuthenticationState>)(noPowerBiState => noPowerBiBuilder =>
		{
			noPowerBiBuilder.OpenComponent<AuthorizeView>(32);
			noPowerBiBuilder.AddComponentParameter(33, "Roles", "CURATOR");
			noPowerBiBuilder.AddComponentParameter(34, "Policy", "IdaFeedback");
			// This view has no NotAuthorized fragment, so a user who fails both checks sees
			// nothing below the header.
			noPowerBiBuilder.AddAttribute(35, "Authorized", (RenderFragment<AuthenticationState>)(curatorOnlyState => curatorOnlyBuilder =>
			{
				curatorOnlyBuilder.OpenComponent<IdaContentCuration>(36);
				curatorOnlyBuilder.CloseComponent();
			}));
			noPowerBiBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		// Only registers page tracking, since the page holds no state of its own.
		InitializeTracking("pages", new[] { "idaDashboard" });
	}

	public void Dispose()
	{
		base.Dispose();
	}
}
