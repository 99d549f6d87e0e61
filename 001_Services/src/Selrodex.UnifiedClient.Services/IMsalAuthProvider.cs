/*
 * Adds no members to IAuthenticationProvider; it gives that contract another distinct type.
 */
using Selrodex.UnifiedClient.Services.Models.Identity;

namespace Selrodex.UnifiedClient.Services;

public interface IMsalAuthProvider : IAuthenticationProvider
{
}
