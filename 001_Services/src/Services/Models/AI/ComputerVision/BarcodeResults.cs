namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

/// <summary>
/// Describes the results of detecting barcodes and QR codes within an image
/// </summary>
public class BarcodeResults
{
    /// <summary>
    /// Contains one or more barcode/QR code recognition results
    /// </summary>
    public RecognitionResult[]? RecognitionResults { get; set; }

    /// <summary>
    /// Describes the location, bounds, and type of barcode/QR code within an image (including text)
    /// </summary>
    public class RecognitionResult
    {
        /// <summary>
        /// Represents the specific type of barcode/QR code, such as "qrcode"
        /// </summary>
        public string BarcodeFormat { get; set; } = string.Empty;

        /// <summary>
        /// Bounds, in pixels, of the barcode/QR code recognized in the image
        /// </summary>
        public RectangleResult? Rectangle { get; set; }

        /// <summary>
        /// The value of the barcode/QR code, as recognized (ie. decoded) by the scanning process
        /// </summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// A set of x, y, w, and h values that describe the position and size of the barcode/QR code within the image
        /// </summary>
        public class RectangleResult
        {
            public int X { get; init; }
            public int Y { get; init; }
            public int W { get; init; }
            public int H { get; init; }
        }
    }
}
