/*
 * Holds a list of computer-vision properties, empty by default.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;

public class CVAnalysisDM()
{
    public List<CVPropertyDM> Properties { get; set; } = new List<CVPropertyDM>();
}
