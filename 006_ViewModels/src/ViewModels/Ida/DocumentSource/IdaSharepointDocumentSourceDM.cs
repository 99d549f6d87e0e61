using System;
using AutoMapper;
using AutoMapper.Internal.Mappers;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class IdaSharepointDocumentSourceDM : BaseIdaDocumentSourceDM, IBaseIdaDocumentSourceDM
    {
        public string SharePointSite { get; set; } = string.Empty;
        public string AzureTenantId { get; set; } = string.Empty;
        public string QueryPath { get; set; } = string.Empty;

        /// <summary>
        /// New sources start on the default AI search with an empty Id, so IsAISearchValid is
        /// already true without an Endpoint or Key.
        /// </summary>
        public IdaSharepointDocumentSourceDM(string name)
        {
            Name = name;
            Type = IdaDocumentSourceType.SharePoint;
            UseDefaultAISearch = true;
        }

        /// <summary>
        /// Type is copied from the source here rather than forced to SharePoint. Bm25Options and
        /// IndexStatus references are shared with the original.
        /// </summary>
        public IdaSharepointDocumentSourceDM(IdaSharepointDocumentSourceDM source)
        {
            Id = source.Id;
            Name = source.Name;
            UseDefaultAISearch = source.UseDefaultAISearch;

            // Add in all of the hidden properties, no need to ToDocumentSource when we already have all these properties.
            Bm25Options = source.Bm25Options;
            Endpoint = source.Endpoint;
            Key = source.Key;
            SharePointSite = source.SharePointSite;
            Type = source.Type;
            IndexStatus = source.IndexStatus;
            AzureTenantId = source.AzureTenantId;
            QueryPath = source.QueryPath;
        }

        /// <summary>
        /// The base constructor maps the shared fields and clears Endpoint and Key under
        /// UseDefaultAISearch.
        /// </summary>
        public IdaSharepointDocumentSourceDM(IdaSharePointDocumentSource source)
            : base(source)
        {
            SharePointSite = source.SharePointSite;
            Type = IdaDocumentSourceType.SharePoint;
            AzureTenantId = source.AzureTenantId;
            QueryPath = source.QueryPath;
        }

        /// <summary>
        /// Joins the two parts with exactly one slash: site "site/a/" and path "/Docs" give
        /// "site/a/Docs". An empty QueryPath leaves a trailing slash.
        /// </summary>
        public string SharePointDocumentLibraryUrl => SharePointSite.TrimEnd('/') + "/" + QueryPath.TrimStart('/');

        public override bool Equals(object? obj)
        {
            return obj is IdaSharepointDocumentSourceDM dM &&
                   base.Equals(dM) &&
                   SharePointDocumentLibraryUrl == dM.SharePointDocumentLibraryUrl &&
                   SharePointSite == dM.SharePointSite &&
                   AzureTenantId == dM.AzureTenantId &&
                   QueryPath == dM.QueryPath;
        }

        public override int GetHashCode()
        {
            HashCode hashCode = new();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(SharePointSite);
            hashCode.Add(SharePointDocumentLibraryUrl);
            hashCode.Add(AzureTenantId);
            hashCode.Add(QueryPath);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Endpoint and Key are sent as empty strings when UseDefaultAISearch is true, matching
        /// what the mapping constructor stores.
        /// </summary>
        public IdaDocumentSource ToDocumentSource()
        {
            IdaSharePointDocumentSource source = new()
            {
                Id = Id,
                Name = Name,
                Bm25Options = Bm25OptionsDM.ToBm25Options(Bm25Options),
                Endpoint = UseDefaultAISearch ? string.Empty : Endpoint,
                Key = UseDefaultAISearch ? string.Empty : Key,
                SharePointSite = SharePointSite,
                QueryPath = QueryPath,
                AzureTenantId = AzureTenantId,
                Type = Type,
            };

            return source;
        }

        public IBaseIdaDocumentSourceDM Clone()
        {
            return new IdaSharepointDocumentSourceDM(this);
        }
    }
}
