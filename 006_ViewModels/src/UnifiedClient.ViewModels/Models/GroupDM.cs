/*
 * Bundles a group's identity, the ids and names of groups it can see, optional home page, custom
 * message and document source settings, a settings object that starts as a new instance, and an
 * integer stack rank.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models
{
	public class GroupDM
	{
		public string Id { get; set; } = string.Empty;
		public string ExternalGroupId { get; set; } = string.Empty;
		public string DisplayName { get; set; } = string.Empty;
		/// <summary>
		/// The id and name lists are separate; nothing in this class keeps them the same length or
		/// in matching order.
		/// </summary>
		public List<string> VisibleGroupIds { get; set; } = [];
		public List<string> VisibleGroupNames { get; set; } = [];
		public HomePageCustomizationSettingsDM? HomePageCustomizationSettings { get; set; }
        public AppConfiguration.CustomMessagesSettingsDM? CustomMessagesSettings { get; set; }

        // Group Settings
        public RemoteAppSettingsDM GroupSettings { get; set; } = new();
        public SelectedIdaDocumentSourcesDM? SelectedIdaDocumentSources { get; set; }
		public int StackRank { get; set; }
	}
}
