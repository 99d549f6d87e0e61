namespace Selrodex.UnifiedClient.Utility.Extensions;

/// <summary>The direction in which a property binding copies values.</summary>
public enum BindingMode
{
    /// <summary>Source to target and target to source.</summary>
    TwoWay,

    /// <summary>Source to target only.</summary>
    OneWay,

    /// <summary>Source to target only, as <see cref="OneWay"/>: the target shows the state that the source owns.</summary>
    OneWayToSource
}
