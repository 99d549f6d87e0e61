/*
 * Base class for the settings list. It keeps one tree view item per settings category, stored by
 * HandleTreeViewRefChanged and looked up by GetTreeViewRef, and uses them to move the highlight
 * when the selected category changes. Assigning SelectedCategory goes through
 * HandleSelectedCategoryChanged, which resets the old item before storing the new category and
 * highlighting its item. After the first render, and on viewport changes, it measures page
 * elements through JavaScript to cap the container's height. ConfirmKCDriveUrlChangeAsync asks for
 * confirmation before a changed drive URL on the Collections category is accepted.
 */
#nullable enable
using JetBrains.Annotations;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;

public class SettingsListComponent : NowComponent
{
	#region Injections
	[Inject]
	protected IJSRuntime? JS { get; set; }

	[Inject]
	protected IDialogService? Dialog { get; set; }
	#endregion

	#region Fields
	/// <summary>
	/// Inline style written by HandleViewportSizeChangedAsync; it stays empty until the first
	/// measurement finishes.
	/// </summary>
	protected string containerStyle = string.Empty;
	/// <summary>
	/// Baseline that ConfirmKCDriveUrlChangeAsync compares against; while it is null, any non-null
	/// current value counts as a change.
	/// </summary>
	protected string? originalKnowledgeCaptureDriveUrl;
	/// <summary>
	/// One form object per category, created eagerly so none of them is null.
	/// </summary>
	protected SettingsForm homepageForm = new();
	protected SettingsForm permissionsForm = new();
	protected SettingsForm idaForm = new();
	protected SettingsForm collectionsForm = new();
	protected SettingsForm reportsForm = new();
	protected SettingsForm callsForm = new();
	protected SettingsForm msForm = new();
	protected SettingsForm groupSettingsForm = new();
	protected SettingsForm customMessagesForm = new();
	protected SettingsForm licensesForm = new();
	protected SettingsForm divisionsForm = new();
	/// <summary>
	/// These are set by HandleTreeViewRefChanged and stay null until the matching item reports
	/// itself, so every lookup result is null-checked before use.
	/// </summary>
	protected MudTreeViewItem<SettingsCategoriesDM>? homepageTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? permissionsTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? idaTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? collectionsTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? reportsTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? callsTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? customMessagesTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? groupSettingsTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? microsoftTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? externalAppsTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? userManagementTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? licensesTreeViewRef;
	protected MudTreeViewItem<SettingsCategoriesDM>? divisionsTreeViewRef;
	/// <summary>
	/// Backing field written only by HandleSelectedCategoryChanged; it starts at the enum's default
	/// value.
	/// </summary>
	SettingsCategoriesDM selectedCategory;
	#endregion

	#region Properties

	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	protected virtual SettingsCategoriesDM SelectedCategory
	{
		get => selectedCategory;
		// The setter does not assign directly: HandleSelectedCategoryChanged needs the previous
		// value, still held in the field, to reset the old tree item.
		set => HandleSelectedCategoryChanged(value);
	}
	#endregion

	#region Lifecycle
	protected override void OnInitialized()
	{
		// Hands the measurement handler to the base class's viewport size tracking.
		StartProcessingViewportSizeChanges(HandleViewportSizeChangedAsync);
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if(firstRender)
		{
			// The measured elements exist in the DOM only after the first render, so the initial
			// measurement waits until here.
			await HandleViewportSizeChangedAsync();
		}
	}
	#endregion

	#region Handlers

	protected virtual async Task HandleViewportSizeChangedAsync()
	{
		if (JS != null)
		{
			// Both JavaScript functions must be defined on the page; their results are used as
			// pixel counts.
			var buttonsHeight = await JS.InvokeAsync<int>("GetElementHeight", "settings-button-row");
			var topOfElementById = await JS.InvokeAsync<int>("GetTopOfElementById", "settings-container");
			var paddingAndBorder = 48;

			// Example: a top of 120 and buttons of 52 give 120 + 52 + 48 = 220, so the style
			// becomes max-height:calc(<viewport height> - 220px);.
			containerStyle = $"max-height:calc({LayoutViewModel.ViewportHeightStr} - {topOfElementById + buttonsHeight + paddingAndBorder}px);";
		}
	}

	protected virtual void HandleSelectedCategoryChanged(SettingsCategoriesDM newCategory)
	{
		// This is read before selectedCategory is overwritten, so it is the item of the previous
		// category.
		var oldTreeItem = GetTreeViewRef(SelectedCategory);

		// Choosing Unknown re-selects the old item and skips resetting its icon. Unknown is still
		// stored, and because GetTreeViewRef returns null for it, nothing else changes.
		if (newCategory == SettingsCategoriesDM.Unknown && oldTreeItem != null)
		{
			oldTreeItem.Selected = true;
		}
		else if (oldTreeItem != null)
		{
			// The Ida item is reset by swapping in its whole inactive SVG markup; every other item
			// is reset through IconColor.
			if (SelectedCategory == SettingsCategoriesDM.Ida)
			{
				oldTreeItem.Icon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<g clip-path=\"url(#clip0_881_82952)\">\r\n<path d=\"M9.67281 15.493L5.52344 20.5003V14.9709C5.52344 14.4622 5.93173 14.0498 6.4355 14.0498H8.76119C9.26495 14.0498 9.67325 14.4622 9.67325 14.9709V15.493H9.67281Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M13.9964 10.7409C13.9964 11.6451 13.2705 12.3783 12.3752 12.3783C11.8195 12.3783 10.7107 12.3725 10.7107 12.3725L10.709 9.11063C10.709 9.11063 11.4798 9.10352 12.3752 9.10352C13.2705 9.10352 13.9964 9.83668 13.9964 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M15.041 10.7409C15.041 9.83668 15.767 9.10352 16.6623 9.10352C17.218 9.10352 18.3267 9.10929 18.3267 9.10929L18.3285 12.3712C18.3285 12.3712 17.5577 12.3783 16.6623 12.3783C15.767 12.3783 15.041 11.6451 15.041 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M7.95342 9.11328H7.32822C6.43718 9.11328 5.71484 9.84279 5.71484 10.7427C5.71484 11.6426 6.43718 12.3721 7.32822 12.3721H7.95342C8.84446 12.3721 9.5668 11.6426 9.5668 10.7427C9.5668 9.84279 8.84446 9.11328 7.95342 9.11328Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M16.8293 3.5H7.17021C3.21003 3.5 0 6.74235 0 10.7414C0 14.1691 2.35781 17.0399 5.52472 17.7909V15.1888C3.74152 14.5139 2.46912 12.7747 2.46912 10.741C2.46912 8.12292 4.57834 5.99275 7.17065 5.99275H16.8298C19.4221 5.99275 21.5313 8.12292 21.5313 10.741C21.5313 13.359 19.4221 15.4892 16.8298 15.4892H16.6859V17.9828H16.8298C20.79 17.9828 24 14.7405 24 10.7414C24 6.74191 20.7895 3.5 16.8298 3.5H16.8293Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M9.67284 15.4893V15.4924L7.60938 17.9825H16.6847V15.4893H9.67284Z\" fill=\"url(#paint0_linear_881_82952)\"/>\r\n</g>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82952\" x1=\"10.3535\" y1=\"14.8019\" x2=\"15.1406\" y2=\"19.5419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-opacity=\"0\"/>\r\n<stop offset=\"0.1\" stop-opacity=\"0.25\"/>\r\n<stop offset=\"0.25\" stop-opacity=\"0.58\"/>\r\n<stop offset=\"0.39\" stop-opacity=\"0.6\"/>\r\n</linearGradient>\r\n<clipPath id=\"clip0_881_82952\">\r\n<rect width=\"24\" height=\"24\" fill=\"white\"/>\r\n</clipPath>\r\n</defs>\r\n</svg>";
			}
			else
			{
				oldTreeItem.IconColor = Color.Default;
			}
		}

		selectedCategory = newCategory;

		var newTreeItem = GetTreeViewRef(newCategory);

		if (newTreeItem != null)
		{
			// SelectedCategory now returns the new category, so this checks the item being
			// highlighted.
			if (SelectedCategory == SettingsCategoriesDM.Ida)
			{
				newTreeItem.Icon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<path d=\"M9.70088 14.8973L5.49023 19.9994V14.3653C5.49023 13.8469 5.90456 13.4268 6.41576 13.4268H8.77579C9.287 13.4268 9.70132 13.8469 9.70132 14.3653V14.8973H9.70088Z\" fill=\"#2369F5\"/>\r\n<path d=\"M13.9122 10.3346C13.9122 11.1886 13.2359 11.8811 12.4018 11.8811C11.8841 11.8811 10.8512 11.8756 10.8512 11.8756L10.8496 8.7948C10.8496 8.7948 11.5677 8.78809 12.4018 8.78809C13.2359 8.78809 13.9122 9.48055 13.9122 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M15.0605 10.3346C15.0605 9.48055 15.8214 8.78809 16.7597 8.78809C17.3421 8.78809 18.5041 8.79354 18.5041 8.79354L18.506 11.8744C18.506 11.8744 17.6981 11.8811 16.7597 11.8811C15.8214 11.8811 15.0605 11.1886 15.0605 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M8.09785 8.78809H7.4765C6.59094 8.78809 5.87305 9.48048 5.87305 10.3346C5.87305 11.1887 6.59094 11.8811 7.4765 11.8811H8.09785C8.98342 11.8811 9.70131 11.1887 9.70131 10.3346C9.70131 9.48048 8.98342 8.78809 8.09785 8.78809Z\" fill=\"#2369F5\"/>\r\n<path d=\"M16.8293 3H7.17021C3.21003 3 0 6.24235 0 10.2414C0 13.669 2.35781 16.5399 5.52472 17.2909V14.6888C3.74152 14.0139 2.46912 12.2747 2.46912 10.241C2.46912 7.62291 4.57834 5.49275 7.17065 5.49275H16.8298C19.4221 5.49275 21.5313 7.62291 21.5313 10.241C21.5313 12.859 19.4221 14.9892 16.8298 14.9892H16.6859V17.4828H16.8298C20.79 17.4828 24 14.2405 24 10.2414C24 6.24191 20.7895 3 16.8298 3H16.8293Z\" fill=\"#2369F5\"/>\r\n<path d=\"M9.67284 14.9893V14.9924L7.60938 17.4824H16.6847L16.928 14.9893H9.67284Z\" fill=\"url(#paint0_linear_881_82890)\"/>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82890\" x1=\"10.3535\" y1=\"14.3019\" x2=\"15.1406\" y2=\"19.0419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-color=\"#2369F5\" stop-opacity=\"0\"/>\r\n<stop offset=\"0.06\" stop-color=\"#2369F5\" stop-opacity=\"0.16\"/>\r\n<stop offset=\"0.17\" stop-color=\"#2369F5\" stop-opacity=\"0.41\"/>\r\n<stop offset=\"0.28\" stop-color=\"#2369F5\" stop-opacity=\"0.62\"/>\r\n<stop offset=\"0.38\" stop-color=\"#2369F5\" stop-opacity=\"0.79\"/>\r\n<stop offset=\"0.46\" stop-color=\"#2369F5\" stop-opacity=\"0.9\"/>\r\n<stop offset=\"0.54\" stop-color=\"#2369F5\" stop-opacity=\"0.97\"/>\r\n<stop offset=\"0.6\" stop-color=\"#2369F5\"/>\r\n</linearGradient>\r\n</defs>\r\n</svg>";
			}
			else
			{
				newTreeItem.IconColor = Color.Primary;
			}
		}
	}

	protected MudTreeViewItem<SettingsCategoriesDM>? GetTreeViewRef(SettingsCategoriesDM category)
	{
		// This must map each category to the same field as HandleTreeViewRefChanged;
		// ApiIntegration uses externalAppsTreeViewRef in both. Unknown and any unlisted category
		// give null.
		return category switch
		{
			SettingsCategoriesDM.Homepage => homepageTreeViewRef,
			SettingsCategoriesDM.Permissions => permissionsTreeViewRef,
			SettingsCategoriesDM.CustomMessages => customMessagesTreeViewRef,
			SettingsCategoriesDM.Collections => collectionsTreeViewRef,
			SettingsCategoriesDM.Reports => reportsTreeViewRef,
			SettingsCategoriesDM.Calls => callsTreeViewRef,
			SettingsCategoriesDM.Ida => idaTreeViewRef,
			SettingsCategoriesDM.GroupSettings => groupSettingsTreeViewRef,
			SettingsCategoriesDM.Microsoft => microsoftTreeViewRef,
			SettingsCategoriesDM.UserManagement => userManagementTreeViewRef,
			SettingsCategoriesDM.ApiIntegration => externalAppsTreeViewRef,
			SettingsCategoriesDM.Licenses => licensesTreeViewRef,
			SettingsCategoriesDM.Divisions => divisionsTreeViewRef,
			_ => null,
		};
	}

	protected void HandleTreeViewRefChanged(TreeViewRefChangedArgs args)
	{
		// Categories without a case are ignored and leave every field unchanged.
		switch (args.Category)
		{
			case SettingsCategoriesDM.Homepage:
				homepageTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Permissions:
				permissionsTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Ida:
				idaTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Collections:
				collectionsTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Reports:
				reportsTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Calls:
				callsTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.CustomMessages:
				customMessagesTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.GroupSettings:
				groupSettingsTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Microsoft:
				microsoftTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.UserManagement:
				userManagementTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.ApiIntegration:
				externalAppsTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Licenses:
				licensesTreeViewRef = args.TreeViewRef;
				break;
			case SettingsCategoriesDM.Divisions:
				divisionsTreeViewRef = args.TreeViewRef;
				break;
		}
	}

	protected async Task<bool> ConfirmKCDriveUrlChangeAsync(string? currentValue)
	{
		// The dialog appears only on the Collections category when the value differs from the
		// baseline; in every other case the change is accepted at once.
		if (SelectedCategory == SettingsCategoriesDM.Collections && currentValue != originalKnowledgeCaptureDriveUrl)
		{
			var result = await OkCancelDialog.ShowOkCancelDialog(Dialog,
				string.Empty, "confirmKCDriveUrlChanges", Resources.Strings.ConfirmChangingSharePointDocumentLibraryUrlText, false, Resources.Strings.Confirm, string.Empty, null).Result;
			// A missing result and a cancelled dialog both reject the change; only a confirmed
			// dialog reaches the final return true.
			if (result?.Canceled is true or null)
			{
				return false;
			}
		}
		return true;
	}
	#endregion
}
