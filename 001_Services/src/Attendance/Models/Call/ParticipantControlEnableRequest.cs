/*
 * Holds one requester's ask to turn participant control on or off.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

public readonly record struct ParticipantControlEnableRequest(string RequesterId, bool Enable);
