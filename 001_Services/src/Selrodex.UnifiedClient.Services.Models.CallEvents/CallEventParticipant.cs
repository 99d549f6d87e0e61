/*
 * A call event participant's name, user id and Teams-user flag.
 */
namespace Selrodex.UnifiedClient.Services.Models.CallEvents;

public class CallEventParticipant
{
    public string Name { get; set; } = string.Empty;

    public string UserId { get; set; } = string.Empty;

    public bool IsTeamsUser { get; set; }
}
