/*
 * One computer-vision property, set only at initialisation, defaulting to Guid.Empty, UNKNOWN and
 * empty strings.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;

public class CVPropertyDM()
{
    public Guid ID { get; init; } = Guid.Empty;
    public CVPropertyTypeDM Type { get; init; } = CVPropertyTypeDM.UNKNOWN;
    public string Name { get; init; } = String.Empty;
    public string Value { get; init; } = String.Empty;
}
