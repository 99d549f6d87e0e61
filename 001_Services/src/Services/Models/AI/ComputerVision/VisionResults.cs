/*
 * Groups up to three result kinds; any one left unset stays null, and each can be replaced after
 * construction.
 */
namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision
{
    public class VisionResults
    {
        public AnalyzeResults? AnalyzeResults { get; set; }
        public OcrResults? OcrResults { get; set; }
        public BarcodeResults? BarcodeResults { get; set; }
    }
}
