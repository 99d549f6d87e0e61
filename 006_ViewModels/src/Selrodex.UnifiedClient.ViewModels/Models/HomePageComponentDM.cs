/*
 * Carries a component name, empty by default, and an enabled flag.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
    public class HomePageComponentDM
    {
        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; }
    }
}
