namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>The window (or activity) that interactive sign-in dialogs belong to.</summary>
public interface IParentActivityOrWindowProvider
{
    object? ParentActivityOrWindow { get; }
}
