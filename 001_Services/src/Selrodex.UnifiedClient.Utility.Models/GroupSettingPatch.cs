namespace Selrodex.UnifiedClient.Utility.Models;

/// <summary>One operation ("add" or "remove") of a patch to a group's settings.</summary>
public class GroupSettingPatch
{
    public string Op { get; set; } = string.Empty;

    public string Key { get; set; } = string.Empty;

    public string? Value { get; set; }
}
