using System;
using AutoMapper;
using AutoMapper.Internal.Mappers;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class IdaBlobStorageDocumentSourceDM : BaseIdaDocumentSourceDM, IBaseIdaDocumentSourceDM
    {
        public string? DocumentStorageAccountConnectionString { get; set; }
        public string? DocumentStorageAccountContainerName { get; set; }

        /// <summary>
        /// Copy constructor used by Clone. Bm25Options and IndexStatus are assigned by reference,
        /// so the clone shares those objects with the original. Type is set to Blob rather than
        /// copied.
        /// </summary>
        public IdaBlobStorageDocumentSourceDM(IdaBlobStorageDocumentSourceDM source)
        {
            Id = source.Id;
            Name = source.Name;
            UseDefaultAISearch = source.UseDefaultAISearch;
            Endpoint = source.Endpoint;
            Key = source.Key;
            Bm25Options = source.Bm25Options;
            IndexStatus = source.IndexStatus;
            Type = IdaDocumentSourceType.Blob;
            DocumentStorageAccountContainerName = source.DocumentStorageAccountContainerName;
            DocumentStorageAccountConnectionString = source.DocumentStorageAccountConnectionString;
        }

        /// <summary>
        /// The base constructor fills the shared fields and stores Endpoint and Key empty when
        /// UseDefaultAISearch is set; this constructor then adds the blob-specific fields.
        /// </summary>
        public IdaBlobStorageDocumentSourceDM(IdaBlobDocumentSource source)
            : base(source)
        {
            Type = IdaDocumentSourceType.Blob;
            DocumentStorageAccountContainerName = source.DocumentStorageAccountContainerName;
            DocumentStorageAccountConnectionString = source.DocumentStorageAccountConnectionString;
        }

        public override bool Equals(object? obj)
        {
            return obj is IdaBlobStorageDocumentSourceDM dM &&
                   base.Equals(dM) &&
                   DocumentStorageAccountConnectionString == dM.DocumentStorageAccountConnectionString &&
                   DocumentStorageAccountContainerName == dM.DocumentStorageAccountContainerName;
        }

        /// <summary>
        /// Hashes the base hash plus the same two blob fields that Equals compares, so equal
        /// instances produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hashCode = new();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(DocumentStorageAccountConnectionString);
            hashCode.Add(DocumentStorageAccountContainerName);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// When UseDefaultAISearch is true, Endpoint and Key are sent as empty strings whatever the
        /// view model holds. A null Bm25Options stays null.
        /// </summary>
        public IdaDocumentSource ToDocumentSource()
        {
            IdaBlobDocumentSource source = new()
            {
                Id = Id,
                Name = Name,
                Endpoint = UseDefaultAISearch ? string.Empty : Endpoint,
                Key = UseDefaultAISearch ? string.Empty : Key,
                Type = Type,
                Bm25Options = Bm25OptionsDM.ToBm25Options(Bm25Options),
                DocumentStorageAccountContainerName = DocumentStorageAccountContainerName,
                DocumentStorageAccountConnectionString = DocumentStorageAccountConnectionString
            };

            return source;
        }

        public IBaseIdaDocumentSourceDM Clone()
        {
            return new IdaBlobStorageDocumentSourceDM(this);
        }
    }
}
