using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// <para>---- Knowledge Collection Add Item Result Codes ----</para>
/// <para>* Unknown = 0</para>
/// <para>* Success = 1</para>
/// <para>* Already exists in collection = 2</para>
/// <para>* Upload failed with access denied = 3</para>
/// <para>* Upload failed with bad request = 4</para>
/// <para>* Delete failed with access denied = 5</para>
/// <para>* Delete failed with bad request = 6</para>
/// <para>* Generic Error = 7</para>
/// </summary>
public enum KCItemResultCodeDM
{
    Unknown = 0,

    Success = 1,

    AlreadyExists = 2,

    UploadErrorAccessDenied = 3,

    UploadErrorBadRequest = 4,

    DeleteErrorAccessDenied = 5,

    DeleteErrorBadRequest = 6,

    GenericError = 7,
}
