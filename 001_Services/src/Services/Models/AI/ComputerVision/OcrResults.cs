namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

/// <summary>
/// The results of OCR recognition including a status string (ie. "Succeeded" = OCR was completed successfully) and an array of OCR results.
/// </summary>
public class OcrResults
{
    /// <summary>
    /// Status of the (OCR) recognition request.
    /// </summary>
    public string? Status { get; init; }

    public RecognitionResult[] RecognitionResults { get; init; } = null!;

    /// <summary>
    /// Individual OCR results for a specific result (page).
    /// </summary>
    public class RecognitionResult
    {
        /// <summary>
        /// The order of this page in a list of OCR recognition results.
        /// </summary>
        public int Page { get; init; }

        /// <summary>
        /// The orientation of the text in clockwise degrees.
        /// </summary>
        public float ClockwiseOrientation { get; init; }

        /// <summary>
        /// Width, in pixels, of the page that has these results applied.
        /// </summary>
        public int Width { get; init; }

        /// <summary>
        /// Height, in pixels, of the page that has these results applied.
        /// </summary>
        public int Height { get; init; }

        /// <summary>
        /// The measured unit - typically "pixel".
        /// </summary>
        public string Unit { get; init; } = string.Empty;

        /// <summary>
        /// An array of text lines that are found as part of the OCR text recognition results.
        /// </summary>
        public OcrResults.Line[] Lines { get; init; } = Array.Empty<Line>();
    }

    /// <summary>
    /// An individual line of recognized text, positioned within a larger context.
    /// </summary>
    public class Line
    {
        /// <summary>
        /// Bounding box of this line (starting in the top-left, clockwise order).
        /// </summary>
        public int[] BoundingBox { get; init; } = Array.Empty<int>();

        /// <summary>
        /// The text of this line, as recognized by an OCR implementation.
        /// </summary>
        public string Text { get; init; } = string.Empty;

        /// <summary>
        /// An array of individual word results, for this line of text, that were recognized using OCR.
        /// </summary>
        public OcrResults.Word[] Words { get; init; } = Array.Empty<Word>();
    }

    /// <summary>
    /// An individual word, positioned by a bounding box, and with an associated string of text for the word.
    /// </summary>
    public class Word
    {
        /// <summary>
        /// The bounding box of the word (starting in the top-left, clockwise order).
        /// </summary>
        public int[] BoundingBox { get; init; } = Array.Empty<int>();

        /// <summary>
        /// The text of the word, as recognized by an OCR implementation.
        /// </summary>
        public string Text { get; init; } = string.Empty;
    }
}
