/*
 * Holds the fields shared by every document source view model: identity, name, type, AI search
 * settings, BM25 options and index status. Derived types call the mapping constructor to copy from
 * the service model. They build on the base Equals and GetHashCode, which compare Id, Name and a
 * combined AI search string.
 */
using System;
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class BaseIdaDocumentSourceDM
    {
        public string Id { get; set; } = string.Empty;
        public string Endpoint { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public IdaDocumentSourceType Type { get; set; }
        public bool UseDefaultAISearch { get; set; }

        public bool IsExpanded { get; set; } = false;
        public Bm25OptionsDM? Bm25Options { get; set; }

        public IdaDocumentSourceIndexStatusDM? IndexStatus { get; set; }

        public BaseIdaDocumentSourceDM()
        {
        }

        /// <summary>
        /// Type is not set here; the derived constructors assign it. With UseDefaultAISearch set,
        /// Endpoint and Key are stored empty instead of being copied.
        /// </summary>
        public BaseIdaDocumentSourceDM(IdaDocumentSource source)
        {
            Id = source.Id;
            Name = source.Name;
            UseDefaultAISearch = source.UseDefaultAISearch;
            Endpoint = UseDefaultAISearch ? string.Empty : source.Endpoint;
            Key = UseDefaultAISearch ? string.Empty : source.Key;
            IndexStatus = IdaDocumentSourceIndexStatusDM.FromIdaDocumentSourceIndexStatus(source.Status);
            Bm25Options = Bm25OptionsDM.FromBm25Options(source.Bm25Options);
            IndexStatus = IdaDocumentSourceIndexStatusDM.FromIdaDocumentSourceIndexStatus(source.Status);

        }

        /// <summary>
        /// Valid when the default search is used, or when both Key and Endpoint are non-empty.
        /// </summary>
        public bool IsAISearchValid => (UseDefaultAISearch) || (!Key.IsNullOrEmpty() && !Endpoint.IsNullOrEmpty());
        /// <summary>
        /// Folds the search settings into one string for equality. With the default search it is
        /// "True" whatever Endpoint and Key hold. Otherwise it is Endpoint followed by Key, so
        /// endpoint "ab" with key "c" compares equal to endpoint "a" with key "bc".
        /// </summary>
        public string AISearchString => !UseDefaultAISearch ? Endpoint + Key : UseDefaultAISearch.ToString();

        public void ClearIndexStatus()
        {
            IndexStatus = null;
        }

        /// <summary>
        /// IsExpanded, Type, Bm25Options and IndexStatus take no part in equality or hashing.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is BaseIdaDocumentSourceDM dM &&
                   Id == dM.Id &&
                   Name == dM.Name &&
                   AISearchString == dM.AISearchString;
        }

        public override int GetHashCode()
        {
            HashCode hashCode = new();
            hashCode.Add(Id);
            hashCode.Add(Name);
            hashCode.Add(AISearchString);
            return hashCode.ToHashCode();
        }
    }
}
