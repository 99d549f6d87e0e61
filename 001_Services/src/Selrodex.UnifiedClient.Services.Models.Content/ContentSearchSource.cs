/*
 * Where content is searched; SharePointDrive is an alias with the same value as Drive.
 */
namespace Selrodex.UnifiedClient.Services.Models.Content;

public enum ContentSearchSource
{
    Workspace,
    Drive,
    SharePointDrive = Drive,
}
