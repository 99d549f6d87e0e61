namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

/// <summary>
/// Represents an individual property from a computer vision analysis
/// </summary>
public class CVProperty
{
    /// <summary>
    /// Unique identifier of this CV property.
    /// </summary>
    public Guid ID { get; } = Guid.NewGuid();

    /// <summary>
    /// The type of property.
    /// </summary>
    public CVPropertyType Type { get; set; } = CVPropertyType.UNKNOWN;

    /// <summary>
    /// The property name or key.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The value of the property, if any.
    /// </summary>
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Visible string representation of this property
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return $"{nameof(CVProperty)}, {nameof(Type)}={Type}, {nameof(Name)}={Name}, {nameof(Value)}={Value}";
    }
}
