/*
 * Enumerations for Ida document sources: where a source's documents live, which error a
 * document-source service reports, and whether a document is active. Each notification code
 * carries an EnumMember value of the form service::error, which gives it a fixed string name.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models
{
    public enum IdaDocumentSourceType
    {
        Unknown,
        Blob,
        SharePoint
    }

    public enum IdaDocumentSourceServiceNotificationCode
    {
        [EnumMember(Value = "ida_document_source_service::load_document_source_error")]
        IdaDocumentSourceLoadError,

        [EnumMember(Value = "ida_document_source_service::delete_document_source_error")]
        IdaDocumentSourceDeleteError,

        [EnumMember(Value = "ida_document_source_service::update_document_source_error")]
        IdaDocumentSourceUpdateError,

        [EnumMember(Value = "ida_document_source_service::create_document_source_error")]
        IdaDocumentSourceCreateError,

        [EnumMember(Value = "ida_document_source_service::index_document_source_error")]
        IdaDocumentSourceIndexError,
    }
}

namespace Selrodex.UnifiedClient.Services.Models.Ida
{
    /// <summary>
    /// Explicit values pin Inactive to 0 and Active to 1, so the numbers stay the same even if the
    /// members are reordered.
    /// </summary>
    public enum DocumentState
    {
        Inactive = 0,
        Active = 1
    }
}
