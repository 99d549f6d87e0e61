/*
 * Builds inline CSS for setting text: normal font weight always, plus the disabled text color and
 * a default cursor when disabled.
 */
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings
{
	public static class SettingsHelper
	{
		public static string TextStyle(bool disabled)
		{
			string defaultStyle = "font-weight: 400;";
			if (disabled)
				defaultStyle += " color: var(--mud-palette-text-disabled); cursor: default;";

			return defaultStyle;
		}
	}
}
