namespace Selrodex.UnifiedClient.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading;
using Utility.Notification;

/// <typeparam name="TNotificationCode">The type of the notification code.</typeparam>
/// <seealso cref="Selrodex.UnifiedClient.Services.ServiceBase{TNotificationCode, System.Object}" />
public abstract class ServiceBase<TNotificationCode> : ServiceBase<TNotificationCode, object>
    where TNotificationCode : Enum
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBase{TNotificationCode}"/> class.
    /// </summary>
    /// <param name="baseServices">The base services.</param>
    protected ServiceBase(IBaseServices baseServices) : base(baseServices)
    {
    }
}

/// <typeparam name="TNotificationCode">The type of the notification code.</typeparam>
/// <typeparam name="TNotificationPayload">The type of the notification payload.</typeparam>
/// <seealso cref="Selrodex.UnifiedClient.Services.ServiceBase" />
public abstract class ServiceBase<TNotificationCode, TNotificationPayload> : ServiceBase
    where TNotificationCode : Enum where TNotificationPayload : class
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBase{TNotificationCode, TNotificationPayload}"/> class.
    /// </summary>
    /// <param name="baseServices">The base services.</param>
    protected ServiceBase(IBaseServices baseServices) : base(baseServices)
    {
        NotificationHelper = new NotificationHelper<TNotificationCode, TNotificationPayload>();
        NotificationHelper.Raised += args => NotificationRaised?.Invoke(args);
    }

    /// <summary>
    /// Occurs when a notification is raised.
    /// </summary>
    public event NotificationHandler<TNotificationCode, TNotificationPayload> NotificationRaised;

    /// <summary>
    /// Gets the notification helper.
    /// </summary>
    /// <value>
    /// The notification helper.
    /// </value>
    protected NotificationHelper<TNotificationCode, TNotificationPayload> NotificationHelper
    {
        get;
        init;
    }
}

/// <seealso cref="CommunityToolkit.Mvvm.ComponentModel.ObservableObject" />
/// <seealso cref="Selrodex.UnifiedClient.Services.IServiceBase" />
public abstract class ServiceBase : ObservableObject, IServiceBase
{
    /// <summary>
    /// The base services
    /// </summary>
    private readonly IBaseServices baseServices;

    /// <summary>
    /// The message handler lock
    /// </summary>
    private readonly SemaphoreSlim _messageHandlerLock = new(1, 1);

    /// <summary>
    /// Gets the initialization task.
    /// </summary>
    /// <value>
    /// The initialization.
    /// </value>
    public Task Initialization
    {
        get;
        protected set;
    } = Task.CompletedTask;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBase" /> class.
    /// </summary>
    /// <param name="baseServices">The base services.</param>
    protected ServiceBase(IBaseServices baseServices)
    {
        this.baseServices = baseServices;
    }

    /// <summary>
    /// Gets the messenger service.
    /// </summary>
    /// <value>
    /// The messenger service.
    /// </value>
    protected IMessengerService MessengerService => baseServices.MessengerService;

    /// <summary>
    /// Gets the settings provider.
    /// </summary>
    /// <value>
    /// The settings provider.
    /// </value>
    protected ISettingsProvider SettingsProvider => baseServices.SettingsProvider;
    
    /// <summary>
    /// Serialized message handling to be used for multi-threaded messaging contexts
    /// </summary>
    protected async Task SerializedMessageHandler(Func<Task> unitOfWork)
    {
        await _messageHandlerLock.WaitAsync();
        try
        {
            await unitOfWork();
        }
        finally
        {
            _messageHandlerLock.Release();
        }
    }
}
