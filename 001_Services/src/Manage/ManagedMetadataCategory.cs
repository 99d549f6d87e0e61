/*
 * Extends managed metadata with a list of category values, empty by default, and the type of value
 * the category accepts.
 */
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class ManagedMetadataCategory : ManagedMetadata
    {
        public List<ManagedMetadataCategoryValue> Values { get; set; } = new List<ManagedMetadataCategoryValue>();

        public ManagedMetadataAcceptedCategoryValueTypes Type { get; set; }
    }
}
