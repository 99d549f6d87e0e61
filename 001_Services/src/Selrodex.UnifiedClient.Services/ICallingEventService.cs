/*
 * Service interface that adds no members to IServiceBase, serving as a marker type.
 */
namespace Selrodex.UnifiedClient.Services;

public interface ICallingEventService : IServiceBase
{
}
