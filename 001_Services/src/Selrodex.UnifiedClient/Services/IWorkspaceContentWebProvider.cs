/*
 * Declares a positional record with a file's Id, DriveId and FileSize, plus a
 * ReadWithDelegatedAccess flag that defaults to false.
 */
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services;

public record ContentManagementFileInfo(string Id, string DriveId, long FileSize, bool ReadWithDelegatedAccess = false);
