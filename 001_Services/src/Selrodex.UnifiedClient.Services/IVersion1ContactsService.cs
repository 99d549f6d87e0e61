/*
 * Adds no members to IContactsService; it only gives the contract a distinct type.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IVersion1ContactsService : IContactsService
{
}
