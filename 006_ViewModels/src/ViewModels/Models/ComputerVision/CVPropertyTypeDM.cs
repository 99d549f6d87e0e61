using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;

/// <summary>
/// Data Model of the CVPropertyType enum
/// <see cref="CVPropertyType"/>
/// </summary>
public enum CVPropertyTypeDM
{
    OCR,
    BARCODE,
    TAG,
    OBJECT,
    UNKNOWN
}
