namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.Branch;

/// <summary>A Branch link click that opened the app.</summary>
public class BranchSession
{
    public string ReferringLink { get; set; } = string.Empty;
}
