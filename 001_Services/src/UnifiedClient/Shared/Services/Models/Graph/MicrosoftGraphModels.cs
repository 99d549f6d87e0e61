/*
 * Result codes for Microsoft Graph upload, update, delete and file-info calls; each enum starts
 * with Success, so its zero default reads as success.
 */
using System.Net.Http;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Graph
{
    public enum GraphUploadResultCode
    {
        Success,
        AccessDenied,
        BadRequest,
        AlreadyExists,
        UnknownError,
    }

    public enum GraphUpdateResultCode
    {
        Success,
        AccessDenied,
        BadRequest,
        /// <summary>
        /// Only updates have Conflict; uploads report AlreadyExists instead.
        /// </summary>
        Conflict,
        UnknownError,
    }

    public enum GraphDeleteResultCode
    {
        Success,
        AccessDenied,
        BadRequest,
        UnknownError,
    }

    public enum GraphFileInfoResultCode
    {
        Success,
        AccessDenied,
        BadRequest,
        UnknownError,
    }
}
