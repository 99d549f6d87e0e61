/*
 * Request to set the state of the user with the given id.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class UserUpdateRequest
{
    public string Id { get; set; } = string.Empty;

    public UserState State { get; set; }
}
