/*
 * Describes a category of integrated apps: each app has display details and a list of actions, and
 * each action is a text paired with a link.
 */
namespace Selrodex.UnifiedClient.Services.Models.Apps;

public class AppIntegration
{
    public string Id { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty rather than null, so callers can enumerate it without a null check.
    /// </summary>
    public List<ApplicationDetails> Apps { get; set; } = new();

    public class ApplicationDetails
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Image { get; set; } = string.Empty;

        public List<ApplicationAction> Actions { get; set; } = new();
    }

    public class ApplicationAction
    {
        public string Text { get; set; } = string.Empty;

        public string Link { get; set; } = string.Empty;
    }
}
