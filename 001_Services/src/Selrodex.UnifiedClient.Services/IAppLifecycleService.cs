/*
 * IsActive flag plus callback setters; only the deactivation callback has a remove method.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IAppLifecycleService : IServiceBase
{
    bool IsActive { get; }

    void SetOnActivated(Action action);

    void SetOnDeactivated(Action action);

    void RemoveOnDeactivated(Action action);
}
