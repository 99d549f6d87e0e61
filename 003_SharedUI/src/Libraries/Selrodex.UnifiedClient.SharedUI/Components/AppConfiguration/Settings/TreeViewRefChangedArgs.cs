/*
 * Pairs a category's tree-view item with its category for parent notifications.
 */
using Selrodex.UnifiedClient.ViewModels;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings
{
	public record TreeViewRefChangedArgs(MudTreeViewItem<SettingsCategoriesDM> TreeViewRef, SettingsCategoriesDM Category);
}
