/*
 * Computer vision message and property types; CVPropertyType covers recognized text, barcodes,
 * tags and objects.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Azure;

namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

public enum CVImageMessageType
{
    Completed
}

public enum CVPropertyType
{
    OCR, BARCODE, TAG, OBJECT, UNKNOWN
}
