/*
 * Sends a category's tree-view item reference to the parent once that reference exists. After a
 * render in which _categoryRef has been set, it raises TreeViewRefChanged with the reference and
 * Category. It then sets a flag so later renders do not send it again.
 */
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingCategory
{
	public partial class BaseAppConfigurationSettingCategory : NowComponent
	{
		#region Members

		private MudTreeViewItem<SettingsCategoriesDM> _categoryRef;

		/// <summary>
		/// Stays false until a notification is actually sent, so a render where the callback was
		/// unbound or Category was 0 leaves the next render to try again.
		/// </summary>
		private bool _notifiedParentOfRefChanged = false;
		#endregion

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
			InitializeTracking("appConfiguration", "baseSettingCategory");
		}

		protected async override Task OnAfterRenderAsync(bool firstRender)
		{
			if (!_notifiedParentOfRefChanged && _categoryRef is not null)
			{
				// A Category equal to 0 is skipped, so no reference is reported for it.
				if (TreeViewRefChanged.HasDelegate && Category != 0)
				{
					await TreeViewRefChanged.InvokeAsync(new(_categoryRef, Category));
					_notifiedParentOfRefChanged = true;
				}
			}
		}

		#endregion
	}
}
