/*
 * Analytics notification codes; ErrorGettingEmbeddables is the only one, value 0.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AnalyticsNotificationCode
{
    ErrorGettingEmbeddables,
}
