/*
 * Interface for Microsoft Graph resources carrying an OData type, mapped to the @odata.type key
 * for both DataContract and System.Text.Json serialization.
 */
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Graph
{
    public interface IResource
    {
        [DataMember(Name = "@odata.type")]
        [JsonPropertyName("@odata.type")]
        public string OdataType { get; init; }
    }
}
