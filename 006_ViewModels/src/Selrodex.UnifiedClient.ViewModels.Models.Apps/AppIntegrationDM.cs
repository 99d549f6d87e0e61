namespace Selrodex.UnifiedClient.ViewModels.Models.Apps;

/// <summary>Data model of AppIntegration: a category of apps the user can install or open.</summary>
public class AppIntegrationDM
{
    public string Id { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public List<ApplicationDetailsDM> Apps { get; set; } = new();

    public class ApplicationDetailsDM
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Image { get; set; } = string.Empty;

        public List<ApplicationActionDM> Actions { get; set; } = new();
    }

    public class ApplicationActionDM
    {
        public string Text { get; set; } = string.Empty;

        public string Link { get; set; } = string.Empty;
    }
}
