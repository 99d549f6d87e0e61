/*
 * Read-only values for an about screen: session, environment, user email, tenant, version and
 * whether switching environment is allowed.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public interface IAboutViewModel : IViewModelBase
{
    string SessionId { get; }
    string AppEnvironment { get; }
    string UserEmail { get; }
    string TenantName { get; }
    string AppVersion { get; }
    bool AllowEnvironmentSwitching { get; }
}
