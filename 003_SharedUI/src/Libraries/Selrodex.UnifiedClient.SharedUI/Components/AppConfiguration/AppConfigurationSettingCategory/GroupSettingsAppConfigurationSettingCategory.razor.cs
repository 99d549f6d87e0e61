/*
 * Category node for the group settings tree. On initialization it binds to the injected group
 * settings view model and asks it whether this category should be shown, storing the answer in
 * _showCategory. LocalCategoryChanges counts the selected group's pending local changes for this
 * category. Tree-view reference notifications are passed on to the parent unchanged.
 */
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingCategory
{
	public partial class GroupSettingsAppConfigurationSettingCategory : NowComponent, IDisposable
	{
		#region Members

		private bool _showCategory;
		#endregion

		#region Injection Properties

		[Inject] private IGroupSettingsAppConfigurationViewModel viewModel { get; set; } = null!;

		#endregion

		#region Parameters

		[Parameter, EditorRequired] public EventCallback<TreeViewRefChangedArgs> TreeViewRefChanged { get; set; }
		[Parameter, EditorRequired] public string Text { get; set; } = string.Empty;
		[Parameter, EditorRequired] public SettingsCategoriesDM Category { get; set; }
		[Parameter, EditorRequired] public string Icon { get; set; } = string.Empty;

		#endregion

		#region Private Properties

		/// <summary>
		/// Picks the change collection that matches Category and returns its Count; with no
		/// selected group, or a category outside the seven listed cases, the result is 0.
		/// </summary>
		private int LocalCategoryChanges => Category switch
		{
			SettingsCategoriesDM.Homepage => viewModel.SelectedGroup?.GroupSettings.LocalHomepageChanges.Count ?? 0,
			SettingsCategoriesDM.Permissions => viewModel.SelectedGroup?.GroupSettings.LocalPermissionsChanges.Count ?? 0,
			SettingsCategoriesDM.Ida => viewModel.SelectedGroup?.GroupSettings.LocalIdaChanges.Count ?? 0,
			SettingsCategoriesDM.Collections => viewModel.SelectedGroup?.GroupSettings.LocalCollectionsChanges.Count ?? 0,
			SettingsCategoriesDM.Reports => viewModel.SelectedGroup?.GroupSettings.LocalReportsChanges.Count ?? 0,
			SettingsCategoriesDM.Calls => viewModel.SelectedGroup?.GroupSettings.LocalCallChanges.Count ?? 0,
			SettingsCategoriesDM.CustomMessages => viewModel.SelectedGroup?.GroupSettings.LocalCustomMessagesChanges.Count ?? 0,
			_ => 0
		};

		#endregion

		#region Lifecycle Methods

		protected override async Task OnInitializedAsync()
		{
			InitializeTracking("appConfiguration", "groupSettingsCategory");
			SetBindingContext(viewModel);

			// Visibility is looked up only here, so a later change to the Category parameter does
			// not re-evaluate _showCategory.
			_showCategory = await viewModel.IsSettingCategoryVisibleAsync(Category);
		}

		public void Dispose()
		{
			base.Dispose();
		}

		#endregion

		#region Event Handlers

		private async Task HandleTreeViewRefChangedAsync(TreeViewRefChangedArgs args)
		{
			if (TreeViewRefChanged.HasDelegate)
				await TreeViewRefChanged.InvokeAsync(args);
		}

		#endregion
	}
}
