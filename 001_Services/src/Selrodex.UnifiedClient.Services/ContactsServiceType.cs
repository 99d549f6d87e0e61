/*
 * Contacts service variants: V1 and V2, then the Graph and Teams directories.
 */
namespace Selrodex.UnifiedClient.Services;

public enum ContactsServiceType
{
    V1,
    V2,
    MsGraphDirectory,
    MsTeamsDirectory,
}
