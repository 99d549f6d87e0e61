using System.Globalization;

namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

/// <summary>
/// Represents the results of a computer vision analysis on an image as a set of key/value pairs.
/// </summary>
public class CVAnalysis
{
    public List<CVProperty> Properties { get; set; } = new();

    /// <summary>
    /// Adds OCR results to the list of computer vision properties
    /// </summary>
    /// <param name="ocrResults">Results from the OCR analyzer</param>
    public void AddOcrProperties(OcrResults ocrResults)
    {
        if (ocrResults?.RecognitionResults == null)
        {
            return;
        }

        Properties.AddRange(
            from result in ocrResults.RecognitionResults
            where result.Lines != null
            from line in result.Lines
            where Properties.Find(x => x.Name == line.Text && x.Type == CVPropertyType.OCR) == null
            select new CVProperty { Type = CVPropertyType.OCR, Name = line.Text });
    }

    /// <summary>
    /// Adds barcode and QRCode results to the list of computer vision properties
    /// </summary>
    /// <param name="barcodeResults">Results from the barcode/QR code analyzer</param>
    public void AddBarcodeProperties(BarcodeResults barcodeResults)
    {
        if (barcodeResults?.RecognitionResults == null)
        {
            return;
        }

        Properties.AddRange(
            from result in barcodeResults.RecognitionResults
            where Properties.Find(x => x.Name == result.Text && x.Type == CVPropertyType.BARCODE) == null
            select new CVProperty { Type = CVPropertyType.BARCODE, Name = result.Text });
    }

    /// <summary>
    /// Adds vision/description analysis results to the list of computer vision properties
    /// </summary>
    /// <param name="analyzeResults">Results from the vision/description analyzer</param>
    public void AddAnalyzeProperties(AnalyzeResults analyzeResults)
    {
        if (analyzeResults.Tags != null)
        {
            AddTagProperties(analyzeResults.Tags);
        }

        if (analyzeResults.Objects != null)
        {
            AddObjectProperties(analyzeResults.Objects);
        }
    }

    /// <summary>
    /// Sorts the list of properties by: type, name, then value.
    /// </summary>
    public void Sort()
    {
        Properties = Properties
            .OrderBy(p => p.Type)
            .ThenBy(p => p.Type == CVPropertyType.BARCODE || p.Type == CVPropertyType.OCR ? p.Name : null)
            .ThenByDescending(p => p.Type == CVPropertyType.TAG || p.Type == CVPropertyType.OBJECT ? p.Value : null)
            .ToList();
    }

    private void AddTagProperties(AnalyzeResults.TagResult[] tagResults)
    {
        foreach (var tag in tagResults)
        {
            Properties.Add(new CVProperty { Type = CVPropertyType.TAG, Name = tag.Name, Value = tag.Confidence.ToString("P", CultureInfo.InvariantCulture) });
        }
    }

    private void AddObjectProperties(AnalyzeResults.ObjectResult[] objectResults)
    {
        foreach (var result in objectResults)
        {
            var property = Properties.Find(x => x.Name == result.Object);
            if (property == null)
            {
                AddObjectProperty(result);
            }
            else
            {
                ConvertToObjectProperty(result, property);
            }
        }
    }

    private static void ConvertToObjectProperty(AnalyzeResults.ObjectResult result, CVProperty property)
    {
        if (result == null || property == null)
        {
            return;
        }

        var objectConfidence = result.Confidence;
        if (double.TryParse(property.Value.Replace("%", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture, out var tagConfidence))
        {
            objectConfidence = Math.Max(tagConfidence / 100.0, objectConfidence);
        }

        property.Value = objectConfidence.ToString("P", CultureInfo.InvariantCulture);
        property.Type = CVPropertyType.OBJECT;
    }

    private void AddObjectProperty(AnalyzeResults.ObjectResult result)
    {
        Properties.Add(new CVProperty { Type = CVPropertyType.OBJECT, Name = result.Object, Value = result.Confidence.ToString("P", CultureInfo.InvariantCulture) });
    }
}
