using Newtonsoft.Json.Serialization;

namespace Selrodex.UnifiedClient.Services;

public static class WorkspaceJsonHelper
{
    /// <summary>
    /// Writes the Workspace search payload's members under their query-language names: a member named with a
    /// leading "__" (used where the name is a C# keyword, such as __bool) is written without it.
    /// </summary>
    public class WorkspaceSearchContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName) =>
            propertyName.StartsWith("__", StringComparison.Ordinal) ? propertyName[2..] : base.ResolvePropertyName(propertyName);
    }
}
