/*
 * Wraps a MudForm for settings forms, awaiting Validate before reading IsValid so the result
 * reflects that run, and exposing a validation reset.
 */
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings
{
	public class SettingsForm : NowComponent
	{
		#region Properties

		public MudForm FormRef { get; set; } = new();

		#endregion

		#region Public Methods

		public async Task<bool> ValidateAsync()
		{
			await FormRef.Validate();
			return FormRef.IsValid;
		}

		public void ResetValidation()
		{
			FormRef.ResetValidation();
		}

		#endregion
	}
}
