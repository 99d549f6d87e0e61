/*
 * Lets a layout set its tracking root and components once, then build element ids from them
 * through IDBuilder.
 */
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Base;

/// <summary>A layout whose elements carry tracking ids, like NowComponent does for components.</summary>
public class TrackableLayoutComponent : LayoutComponentBase
{
    protected string Root { get; private set; } = string.Empty;
    protected string[] Components { get; private set; } = Array.Empty<string>();

    protected void InitializeTracking(string root, params string[] components)
    {
        Root = IDBuilder.RootPrefix + root;
        Components = components;
    }

    /// <summary>
    /// After InitializeTracking("chat", "list"), BuildId("send") gives "now-chat-list-send".
    /// </summary>
    protected string BuildId(string id = "")
    {
        return IDBuilder.BuildId(Root, Components, id);
    }
}
