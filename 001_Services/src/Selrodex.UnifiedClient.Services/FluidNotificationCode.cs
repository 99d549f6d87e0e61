/*
 * Declares no codes, yet it can still type a notification raiser.
 */
namespace Selrodex.UnifiedClient.Services;

public enum FluidNotificationCode
{
}
