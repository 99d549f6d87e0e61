using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.Graph;
using Microsoft.IdentityModel.Tokens;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.JavaScript;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

#region Parameters
/// <summary>
/// The parameters to pass when updating a SharePoint URL.
/// </summary>
/// <param name="Url">The URL string.</param>
/// <param name="DriveId">The drive ID.</param>
public record UpdateSharePointUrlParams(string? Url, string? DriveId);

/// <summary>
/// Data to be passed to the ResetKnowledgeCollectionAction command.
/// </summary>
/// <param name="KnowledgeCollectionId">The knowledge collection ID.</param>
/// <param name="KnowledgeItemType">The knowledge item type corresponding to the tab to reset.</param>
/// <param name="ItemContext">The item context, if any; this is only needed when the resetting a procedure tab.</param>
/// <param name="WithVideo">True iff all the attached videos should also be reset.</param>
public record KnowledgeActionResetParams(
    string KnowledgeCollectionId,
    KnowledgeItemTypeDM KnowledgeItemType,
    object? ItemContext = null,
    bool WithVideo = false);

/// <summary>
/// Data to be passed to the SetCurrentKnowledgeItem command.
/// </summary>
/// <param name="CollectionId">The knowledge collection ID.</param>
/// <param name="ItemId">The knowledge item ID.</param>
public record SetCurrentKnowledgeItemParams(string CollectionId, string ItemId);

#endregion Parameters
