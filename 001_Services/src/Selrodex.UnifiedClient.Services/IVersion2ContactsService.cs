/*
 * Adds no members to IContactsService; it only gives the contract another distinct type.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IVersion2ContactsService : IContactsService
{
}
