namespace Selrodex.UnifiedClient.Utility.Helpers;

/// <summary>Which way an image may be resized to fit a box.</summary>
public enum ScaleType
{
    /// <summary>Only shrink images larger than the box.</summary>
    ScaleDown,

    /// <summary>Only enlarge images smaller than the box.</summary>
    ScaleUp,

    /// <summary>Shrink or enlarge to fit the box.</summary>
    ScaleBoth
}
