/*
 * Code-behind for the API client settings form. On initialization it binds the injected view
 * model, creates a hidden Info alert helper and subscribes it to the view model's notifications;
 * Dispose removes that subscription again. The handlers pass an add request to the view model's
 * command and open a help dialog whose parameters are read from the view model's URLs.
 */
using JetBrains.Annotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.ApiClient;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.ApiClient;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgForms;

public partial class ApiClientSettings : NowComponent, IDisposable
{
	#region Fields
	/// <summary>
	/// The helper created here is replaced in OnInitialized, so the subscribed handler belongs to
	/// that later instance.
	/// </summary>
	AlertNotificationHelper notification = new();
	#endregion

	#region Injections
	[Inject]
	IDialogService Dialog { get; set; } = null!;

	[Inject]
	[UsedImplicitly]
	IApiClientSettingsViewModel viewModel { get; set; } = null!;
	#endregion

	#region Lifetime
	protected override void OnInitialized()
	{
		InitializeTracking("forms", "apiClientSettings");

		SetBindingContext(viewModel);

		notification = new AlertNotificationHelper { Visible = false, Severity = Severity.Info };
		// This subscription links the component to the view model's event until Dispose removes it
		// with the same helper's handler.
		viewModel.NotificationRaised += notification.NotificationRaisedHandler;
	}

	public void Dispose()
	{
		viewModel.NotificationRaised -= notification.NotificationRaisedHandler;
		base.Dispose();
	}
	#endregion

	#region Handlers
	private void AddNewClient()
	{
		viewModel.AddNewCommand.Execute(null);
	}

	void OnHelpClicked()
	{
		// TrimEnd strips every trailing slash from Authority, not just one.
		var dialogParams = new DialogParameters
		{
			["Authority"] = viewModel.Authority.TrimEnd('/'),
			["PostmanCollectionUrl"] = viewModel.PostmanCollectionUrl,
			["MeetingsApiSwaggerUrl"] = viewModel.MeetingsApiSwaggerUrl,
			["CollectionsApiSwaggerUrl"] = viewModel.CollectionsApiSwaggerUrl,
			["IdaApiSwaggerUrl"] = viewModel.IdaApiSwaggerUrl,
		};

		Dialog.Show<ApiClientHelpDialog>(Strings.UsingExternalApplications, parameters: dialogParams);
	}
	#endregion
}
