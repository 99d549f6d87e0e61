/*
 * Relays tree-view reference notifications for one settings category: after starting tracking
 * under the app configuration context, it passes each TreeViewRefChangedArgs handed to
 * HandleTreeViewRefChangedAsync on to its own parent through TreeViewRefChanged.
 */
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingCategory
{
	public partial class AppConfigurationSettingCategory : NowComponent
	{
		#region Parameters

		[Parameter, EditorRequired] public EventCallback<TreeViewRefChangedArgs> TreeViewRefChanged { get; set; }
		[Parameter, EditorRequired] public string Text { get; set; } = string.Empty;
		[Parameter, EditorRequired] public SettingsCategoriesDM Category { get; set; }
		[Parameter, EditorRequired] public string Icon { get; set; } = string.Empty;
		[Parameter] public bool ForGroupSettings { get; set; }

		#endregion

		#region Lifecycle Methods

		protected override void OnInitialized()
		{
			InitializeTracking("appConfiguration", "settingsCategory");
		}

		#endregion

		#region Event Handlers

		private async Task HandleTreeViewRefChangedAsync(TreeViewRefChangedArgs args)
		{
			// Checking HasDelegate means nothing is raised when the parent left TreeViewRefChanged
			// unbound.
			if (TreeViewRefChanged.HasDelegate)
				await TreeViewRefChanged.InvokeAsync(args);
		}

		#endregion
	}
}
