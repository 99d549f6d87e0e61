/*
 * Per-request options; currently only the advanced citation switch.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaRequestSettings
{
    public bool UseAdvancedCitation { get; set; }
}
