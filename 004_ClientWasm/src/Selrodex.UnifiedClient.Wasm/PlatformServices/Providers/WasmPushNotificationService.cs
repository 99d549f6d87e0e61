/*
 * Provides browser push notifications for the WebAssembly client. The setup runs in this order:
 * read the notification permission through a JS module, register a service worker, install a
 * callback for incoming pushes, then subscribe. The subscription JSON that JS sends back is
 * registered with a server under a device id stored locally. JS calls back into this instance
 * through a DotNetObjectReference. Incoming pushes become chat, call or meeting messenger
 * messages. Boolean flags record each finished step so repeated triggers skip work already done.
 * Three semaphores serialize setup, subscribing and registering. Chat and call state changes are
 * also forwarded to JS, and a screen capture provider that only throws NotSupportedException is
 * included.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.ScreenCapture;
using Selrodex.UnifiedClient.PlatformInterfaces.Shared;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.JS;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Services.PushNotifications;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

#region PushNotifications

/// <summary>
/// <see cref="IPushNotificationService"/> implementation for Wasm.
/// </summary>
public partial class WasmPushNotificationService : ServiceBase, IPushNotificationService, IDisposable
{
    /// <summary>
    /// Local storage key for the generated device id, so every registration from the same browser
    /// storage reuses one id.
    /// </summary>
    private const string DeviceIdKey = "push_device_id";
    /// <summary>
    /// Only "granted" and "denied" are recognised; any other string, or null, maps to Unknown in
    /// the NotificationPermissionResult setter.
    /// </summary>
    private const string NotificationPermissionDenied = "denied";
    private const string NotificationPermissionGranted = "granted";
    /// <summary>
    /// These names are passed as strings to the module helper, so each must match an exported
    /// function of the JS module exactly.
    /// </summary>
    private const string SubscribeUserToPushFunction = "subscribeUserToPush";
    private const string UnsubscribeUserFromPushFunction = "unsubscribeUserFromPush";
    private const string GetNotificationPermissionFunction = "getNotificationPermission";
    private const string RequestNotificationPermissionFunction = "requestNotificationPermission";
    private const string TryToRegisterServiceWorkerFunction = "tryToRegisterServiceWorker";
    private const string InitializePushNotificationResultCallbackHandlerFunction = "initializePushNotificationResultCallbackHandler";
    /// <summary>
    /// The two handle functions receive camelCase JSON built from the small data classes at the end
    /// of this file.
    /// </summary>
    private const string HandleChatServiceMessageFunction = "handleChatServiceMessage";
    private const string HandleCallServiceMessageFunction = "handleCallServiceMessage";

    protected readonly IAuthService _authService;
    protected readonly IChatService _chatService;
    protected readonly ICallService _callService;
    protected readonly IKnowledgeCollectionService _knowledgeCollectionService;
    /// <summary>
    /// Holds only the device id in this class.
    /// </summary>
    protected readonly IUnsecureLocalStorageProvider _unsecureStorageProvider;
    protected readonly IPushNotificationsApiWebProvider _pushWebProvider;
    /// <summary>
    /// Module helper through which every JS function in this class is invoked.
    /// </summary>
    protected readonly IJSModuleHelper _jsWasmPushNotificationService;
    protected readonly IJSModuleHelper _jsPushNotificationServiceWorker;
    protected readonly IMessengerService _messengerService;
    protected readonly ISettingsProvider _settingsProvider;
    protected readonly IAppConfigurationService _appConfigurationService;
    protected readonly ILogger<WasmPushNotificationService> _logger;

    /// <summary>
    /// Handed to JS so the script can call the JSInvokable methods on this instance; created once
    /// and reused for both the subscription and the push callbacks.
    /// </summary>
    private readonly DotNetObjectReference<WasmPushNotificationService> _thisDotNetRef;

    /// <summary>
    /// Subscription received from JS; non-null means the browser has one, and it is cleared only
    /// after JS reports a successful unsubscribe.
    /// </summary>
    private PushSubscription? _pushSubscription;
    /// <summary>
    /// Set once the subscribe call to JS returns, before JS calls back with the subscription, so a
    /// second trigger in that gap does not subscribe again; reset on unsubscribe.
    /// </summary>
    private bool _pushSubscriptionCreated;
    /// <summary>
    /// Set only after the server accepts the registration, so later token or subscription events do
    /// not register again; reset on unsubscribe.
    /// </summary>
    private bool _pushSubscriptionRegistered;
    /// <summary>
    /// This flag and the next mark one-time setup steps and are never reset, so after a logout and
    /// new login the setup skips straight to subscribing.
    /// </summary>
    private bool _serviceWorkerRegistered;
    private bool _handlePushNotificationCallbackInitialized;
    private bool _disposed;

    /// <summary>
    /// Whether the browser supports push notifications.
    /// </summary>
    [ObservableProperty]
    private bool _supportsPushNotifications;

    /// <summary>
    /// The current notification permission status.
    /// </summary>
    [ObservableProperty]
    private IPermissionsService.PermissionStatus _currentNotificationPermission;

    /// <summary>
    /// Public vapid key.
    /// </summary>
    private string? _webPushPublicKey;

    /// <summary>
    /// The current notification permission.
    /// </summary>
    private string? _notificationPermissionResult;

    /// <summary>
    /// The <see cref="_notificationPermissionResult"/> property to allow updating the <see cref="CurrentNotificationPermission" />.
    /// </summary>
    /// <remarks>
    /// If the JS file adds any additional possibility for return results in addition to "granted"/"denied", please revisit the mapping logic in the setter.
    /// </remarks>
    private string? NotificationPermissionResult
    {
        get => _notificationPermissionResult;
        set
        {
            _notificationPermissionResult = value;

            // Assigning the generated CurrentNotificationPermission property raises its change
            // notification, so each set of NotificationPermissionResult updates observers; for
            // example "granted" gives Granted, and null gives Unknown.
            CurrentNotificationPermission = _notificationPermissionResult switch
            {
                NotificationPermissionGranted => IPermissionsService.PermissionStatus.Granted,
                NotificationPermissionDenied => IPermissionsService.PermissionStatus.Denied,
                _ => IPermissionsService.PermissionStatus.Unknown
            };
        }
    }

    /// <summary>
    /// Concurrency lock for initializing the provider.
    /// </summary>
    private readonly SemaphoreSlim _initializePushNotificationsLock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Concurrency  lock for registering the user push subscription.
    /// </summary>
    private readonly SemaphoreSlim _registerPushSubscriptionLock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Concurrency lock for subscribing the user to push.
    /// </summary>
    private readonly SemaphoreSlim _subscribeUserToPushLock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Json settings to handle passing values between JS and .NET.
    /// </summary>
    private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };

    /// <summary>
    /// The ACS user ID.
    /// </summary>
    private string _acsUserId = string.Empty;

    /// <summary>
    /// The JS Service Worker file name.
    /// </summary>
    private string _jsServiceWorkerFileName = "PushNotificationServiceWorker.js";

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="baseServices"><see cref="IBaseServices"/>.</param>
    /// <param name="authService"><see cref="IAuthService"/>.</param>
    /// <param name="chatService"><see cref="IChatService"/>.</param>
    /// <param name="callService"><see cref="ICallService"/>.</param>
    /// <param name="knowledgeCollectionService"><see cref="IKnowledgeCollectionService"/>.</param>
    /// <param name="unsecureStorageProvider"><see cref="IUnsecureLocalStorageProvider"/>.</param>
    /// <param name="pushWebProvider"><see cref="IPushNotificationsApiWebProvider"/>.</param>
    /// <param name="jsWasmPushNotificationService"><see cref="IJSModuleHelper"/> for the JS module that provides functionality.</param>
    /// <param name="jsPushNotificationServiceWorker"><see cref="IJSModuleHelper"/> for the JS Service Worker.</param>
    /// <param name="messengerService"><see cref="IMessengerService"/>.</param>
    /// <param name="settingsProvider"><see cref="ISettingsProvider"/>.</param>
    /// <param name="appConfigurationService"><see cref="IAppConfigurationService"/>.</param>
    /// <param name="logger"><see cref="ILogger{TCategoryName}"/>.</param>
    public WasmPushNotificationService(
        IBaseServices baseServices,
        IAuthService authService,
        IChatService chatService,
        ICallService callService,
        IKnowledgeCollectionService knowledgeCollectionService,
        IUnsecureLocalStorageProvider unsecureStorageProvider,
        IPushNotificationsApiWebProvider pushWebProvider,
        IJSModuleHelper jsWasmPushNotificationService,
        IJSModuleHelper jsPushNotificationServiceWorker,
        IMessengerService messengerService,
        ISettingsProvider settingsProvider,
        IAppConfigurationService appConfigurationService,
        ILogger<WasmPushNotificationService> logger)
        : base(baseServices)
    {
        _authService = authService;
        _chatService = chatService;
        _callService = callService;
        _knowledgeCollectionService = knowledgeCollectionService;
        _unsecureStorageProvider = unsecureStorageProvider;
        _pushWebProvider = pushWebProvider;
        _messengerService = messengerService;
        _jsWasmPushNotificationService = jsWasmPushNotificationService;
        // Binds the helper to a module named after this class, loaded relative to "./".
        _jsWasmPushNotificationService.Initialize(GetType().Name, "./", 5);
        // One value versions both the worker file name handed to JS for registration and the
        // helper for that script, so both refer to the same version.
        var cacheBustingVersion = 8;
        _jsServiceWorkerFileName = JSModuleHelper.AppendVersion(_jsServiceWorkerFileName, cacheBustingVersion);
        _jsPushNotificationServiceWorker = jsPushNotificationServiceWorker;
        _jsPushNotificationServiceWorker.Initialize("PushNotificationServiceWorker", "./", cacheBustingVersion);
        _settingsProvider = settingsProvider;
        _appConfigurationService = appConfigurationService;
        _logger = logger;

        // Must exist before any JS call, because the subscribe and callback setup steps pass it to
        // the script.
        _thisDotNetRef = DotNetObjectReference.Create(this);

        // Logout removes the browser subscription and a cancelled logout subscribes again; both
        // handlers first check the feature flag and key.
        _authService.OnLogout += UnsubscribeUserFromPushAsync;
        _authService.OnLogoutCancelled += SubscribeUserToPushAsync;

        // Chat thread and call activity changes are forwarded to the JS module as they happen.
        _chatService.RegisterPropertyChangedCallback(static s => s.ChatThreadId, HandleChatThreadIdChanged);
        _callService.RegisterPropertyChangedCallback(static s => s.IsCallActive, HandleIsCallActiveChanged);

        // AppConfigurationMessage is what first loads the key and starts setup; login and token
        // messages continue it.
        RegisterEvents();
    }

    /// <summary>
    /// Finalizer.
    /// </summary>
    ~WasmPushNotificationService()
    {
        // The finalizer path does no work, because Dispose(false) returns before detaching
        // anything.
        Dispose(false);
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // Only an explicit Dispose() detaches handlers, since during finalization the other
        // services may already be finalized; _disposed is set only on that path.
        if (!_disposed)
        {
            if (!disposing)
            {
                return;
            }

            // Callbacks are removed by property name and must be the same method groups that were
            // registered, so delegate equality finds them.
            _chatService.RemovePropertyChangedCallback(nameof(_chatService.ChatThreadId), HandleChatThreadIdChanged);
            _callService.RemovePropertyChangedCallback(nameof(_callService.IsCallActive), HandleIsCallActiveChanged);

            _authService.OnLogout -= UnsubscribeUserFromPushAsync;
            _authService.OnLogoutCancelled -= SubscribeUserToPushAsync;
            _disposed = true;
        }
    }

    /// <inheritdoc/>
    public async Task SubscribeUserToPushAsync()
    {
        // Returns before taking the lock when the flag is off or no key is loaded.
        if (!await CanUseWebPushNotificationsAsync())
        {
            return;
        }

        // InitializePushNotificationsAsync calls this while holding its own, separate lock, so the
        // two waits cannot block each other.
        await _subscribeUserToPushLock.WaitAsync();

        try
        {
            // Subscribes only when there is no subscription, none has been requested, and the push
            // callback is installed, so subscribing cannot start before setup has finished the
            // service worker and callback steps.
            if (_pushSubscription is null &&
                !_pushSubscriptionCreated &&
                _handlePushNotificationCallbackInitialized)
            {
                // Serialized with the camelCase settings, e.g. {"notificationIcon":"..."}.
                var notificationSetupMessageData = new OnsightNowNotificationSetupMessageData
                {
                    NotificationIcon = WhiteLabelling.WhiteLabelling.AppIcon
                };

                var notificationSetupMessageDataSerialized = JsonConvert.SerializeObject(notificationSetupMessageData, _jsonSerializerSettings);

                // JS receives this instance, the name of the method to call back, the versioned
                // worker file and the key; the subscription arrives later through
                // HandleSubscribeUserToPushAsync, not as a return value.
                await _jsWasmPushNotificationService.InvokeVoidAsync(SubscribeUserToPushFunction,
                                                                     _thisDotNetRef,
                                                                     nameof(HandleSubscribeUserToPushAsync),
                                                                     _jsServiceWorkerFileName,
                                                                     _webPushPublicKey,
                                                                     notificationSetupMessageDataSerialized);

                // Reached only when the JS call does not throw, so a failed call leaves the flag
                // false and a later trigger tries again.
                _pushSubscriptionCreated = true;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SubscribeUserToPushAsync: Exception subscribing user to push: {Message}", ex.Message);
        }
        finally
        {
            _subscribeUserToPushLock.Release();
        }
    }

    /// <inheritdoc/>
    public async Task UnsubscribeUserFromPushAsync()
    {
        if (!await CanUseWebPushNotificationsAsync())
        {
            return;
        }

        // Runs without a lock, unlike subscribe and register.
        try
        {
            // Needs both a known subscription and the installed callback; otherwise there is
            // nothing to remove.
            if (_pushSubscription is not null &&
                _handlePushNotificationCallbackInitialized)
            {
                // On false or an exception all state is kept, so a later unsubscribe can try
                // again.
                var successfullyUnsubscribed = await _jsWasmPushNotificationService.InvokeAsync<bool>(UnsubscribeUserFromPushFunction);

                if (successfullyUnsubscribed)
                {
                    // Clearing the subscription and both flags lets a later
                    // SubscribeUserToPushAsync and RegisterPushSubscriptionAsync run again from
                    // the start.
                    _pushSubscription = null;

                    _pushSubscriptionCreated = false;
                    _pushSubscriptionRegistered = false;

                    _logger.LogInformation("Successfully unsubscribed the user from the push subscription");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "UnsubscribeUserFromPushAsync: Exception unsubscribing user from push: {Message}", ex.Message);
        }
    }

    /// <inheritdoc/>
    public async Task HandlePushNotification(PushNotificationContext pushNotificationContext)
    {
        // Dispatches on the runtime type; each kind forwards only one action, and other actions or
        // unknown context types are dropped.
        switch (pushNotificationContext)
        {
            // Chat notification.
            case ChatPushNotificationContext chatPushNotificationContext:
            {
                if (chatPushNotificationContext.Action == ChatPushNotificationActionType.NewMessagesReceived)
                {
                    _messengerService.Send(new PushNotificationChatMessage(chatPushNotificationContext, PushNotificationChatActionMessageType.GoToThread));
                }
                break;
            }
            // Call notification.
            case CallPushNotificationContext callPushNotificationContext:
            {
                if (callPushNotificationContext.Action == CallPushNotificationActionType.IncomingCall)
                {
                    _messengerService.Send(new PushNotificationCallMessage(callPushNotificationContext, PushNotificationCallActionMessageType.HandleIncomingCall));
                }
                break;
            }
            // Meeting notification.
            case MeetingPushNotificationContext meetingPushNotificationContext:
            {
                if (meetingPushNotificationContext.Action == MeetingPushNotificationActionType.NewMeeting)
                {
                    // Before sending, the meeting's collection id is looked up and copied onto the
                    // context; if none is found, CollectionId keeps its existing value.
                    var meetingOnsightKnowledgeCollection = await _knowledgeCollectionService.GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, meetingPushNotificationContext.MeetingId);

                    if (meetingOnsightKnowledgeCollection is not null)
                    {
                        meetingPushNotificationContext.CollectionId = meetingOnsightKnowledgeCollection.Id;
                    }

                    _messengerService.Send(new PushNotificationMeetingMessage(meetingPushNotificationContext, PushNotificationMeetingActionMessageType.HandleMeetingStarted));
                }

                break;
            }
            default:
                break;
        }
    }

    /// <summary>
    /// Handler triggered when there is a new push subscription to handle.
    /// </summary>
    /// <param name="pushSubscription">New <see cref="PushSubscription"/>.</param>
    [JSInvokable]
    public async Task HandleSubscribeUserToPushAsync(string pushSubscription)
    {
        // Null or empty input is ignored; Newtonsoft's default settings match property names
        // case-insensitively, so camelCase JSON from JS binds to PushSubscription.
        if (!string.IsNullOrEmpty(pushSubscription))
        {
            _pushSubscription = JsonConvert.DeserializeObject<PushSubscription>(pushSubscription);

            // Registration still needs _acsUserId; if no token has arrived yet, it is skipped here
            // and HandleAcsTokenMessage triggers it later.
            await RegisterPushSubscriptionAsync();
        }
    }

    /// <summary>
    /// Handler triggered when there is a new push notification to handle.
    /// </summary>
    /// <param name="jsPushNotificationContext">Serialized context from the Javascript handler.</param>
    [JSInvokable]
    public void HandleJSPushNotification(object? jsPushNotificationContext)
    {
        // The interop argument's ToString supplies the text that
        // PushNotificationHelper.DeserializeContext parses; a null argument or a null parse result
        // is ignored.
        if (jsPushNotificationContext is not null)
        {
            var pushNotificationContext = PushNotificationHelper.DeserializeContext(jsPushNotificationContext.ToString() ?? string.Empty);

            if (pushNotificationContext is not null)
            {
                // Started on Task.Run and not awaited, so the JS call returns without waiting for
                // dispatch, including the meeting collection lookup.
                Task.Run(async () => await HandlePushNotification(pushNotificationContext));
            }
        }
    }

    /// <summary>
    /// Register events.
    /// </summary>
    private void RegisterEvents()
    {
        // Each registration uses this instance as recipient; the handlers receive it as their
        // first argument.
        _messengerService.Register<ChatServiceMessage>(this, HandleChatServiceMessage);
        _messengerService.Register<CallServiceMessage>(this, HandleCallServiceMessage);
        _messengerService.Register<LoginMessage>(this, HandleLoginMessage);
        _messengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);
        _messengerService.Register<AppConfigurationMessage>(this, HandleAppConfigurationMessage);
    }

    /// <summary>
    /// Determine whether we can use web push notifications or not.
    /// </summary>
    /// <returns>True if the app can use web push notifications, or false otherwise</returns>
    private async Task<bool> CanUseWebPushNotificationsAsync() => !string.IsNullOrEmpty(_webPushPublicKey) && await _appConfigurationService.IsEnabledAsync("WebPushNotifications");

    /// <summary>
    /// Register the current push subscription for this device.
    /// </summary>
    private async Task RegisterPushSubscriptionAsync()
    {
        // Both the subscription callback and token messages can enter at the same time; checking
        // the flag inside the lock means only one of them registers.
        await _registerPushSubscriptionLock.WaitAsync();

        try
        {
            // Needs a subscription, a user id and no earlier success, so the subscription and
            // token can arrive in either order and still produce one registration.
            if (_pushSubscription is not null &&
                !string.IsNullOrEmpty(_acsUserId) &&
                !_pushSubscriptionRegistered)
            {
                // Read with an empty default; the first registration generates a GUID and stores
                // it, and later calls reuse the stored value.
                var deviceId = await _unsecureStorageProvider.GetAsync(DeviceIdKey, string.Empty);

                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString();

                    await _unsecureStorageProvider.SetAsync(DeviceIdKey, deviceId);
                }

                _logger.LogInformation("Registering push subscription for device: {DeviceId}", deviceId);

                // The subscription is serialized with default settings here, not the camelCase
                // settings used for JS calls.
                var pushRegistrationSucceeded = await _pushWebProvider.RegisterAsync(WhiteLabelling.WhiteLabelling.ApplicationId,
                                                                                     deviceId,
                                                                                     string.Empty,
                                                                                     JsonConvert.SerializeObject(_pushSubscription),
                                                                                     PushRegistrationPlatform.Web);

                // On failure the flag stays false, so the next subscription callback or user id
                // change tries again.
                if (pushRegistrationSucceeded)
                {
                    _logger.LogInformation("Push subscription successfully registered");

                    _pushSubscriptionRegistered = true;
                }
                else
                {
                    _logger.LogError("Failed to register push subscription");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "RegisterPushSubscriptionAsync: Exception registering push subscription: {Message}", ex.Message);
        }
        finally
        {
            _registerPushSubscriptionLock.Release();
        }
    }

    /// <summary>
    /// Handle <see cref="LoginMessage"/>.
    /// </summary>
    /// <param name="o"><see cref="object"/></param>
    /// <param name="message"><see cref="LoginMessage"/>.</param>
    private async void HandleLoginMessage(object o, LoginMessage message)
    {
        // Login runs setup without prompting; if permission is not already granted, setup stops
        // until a call passes promptForPermission as true.
        if (message.Type == LoginMessageType.LoggedIn)
        {
            await InitializePushNotificationsAsync(promptForPermission: false);
        }
    }

    #region Setup

    /// <inheritdoc/>
    public async Task InitializePushNotificationsAsync(bool promptForPermission)
    {
        if (!(await CanUseWebPushNotificationsAsync()))
        {
            return;
        }

        // Serializes setup, so a login and a configuration message arriving together do not run
        // the one-time steps twice.
        await _initializePushNotificationsLock.WaitAsync();

        try
        {
            // First ensure that push notifications are supported and get the current status.
            NotificationPermissionResult = await _jsWasmPushNotificationService.InvokeAsync<string>(GetNotificationPermissionFunction);
            _logger.LogInformation("InitializePushNotificationsAsync: Current permission is {NotificationPermissionResult}", NotificationPermissionResult);

            // A null permission result from JS is taken to mean notifications are unsupported, and
            // setup stops.
            SupportsPushNotifications = NotificationPermissionResult is not null;

            if (!SupportsPushNotifications)
            {
                _logger.LogError("InitializePushNotificationsAsync: Notifications not supported.");
                return;
            }

            // When not granted, setup returns unless prompting is allowed; with prompting it asks
            // once and stops unless the answer is "granted".
            if (NotificationPermissionResult != NotificationPermissionGranted)
            {
                if (!promptForPermission)
                {
                    return;
                }

                NotificationPermissionResult = await _jsWasmPushNotificationService.InvokeAsync<string>(RequestNotificationPermissionFunction);

                if (NotificationPermissionResult != NotificationPermissionGranted)
                {
                    _logger.LogError("InitializePushNotificationsAsync: Notification permission not granted");
                    return;
                }
            }

            // A false result is logged and leaves the flag false, so the next setup call attempts
            // registration again.
            if (!_serviceWorkerRegistered)
            {
                _serviceWorkerRegistered = await _jsWasmPushNotificationService.InvokeAsync<bool>(TryToRegisterServiceWorkerFunction, _jsServiceWorkerFileName);

                if (!_serviceWorkerRegistered)
                {
                    _logger.LogError("InitializePushNotificationsAsync: Unable to register the service worker");
                    return;
                }
            }

            // This flag is also what SubscribeUserToPushAsync and UnsubscribeUserFromPushAsync
            // require before acting.
            if (!_handlePushNotificationCallbackInitialized)
            {
                await _jsWasmPushNotificationService.InvokeVoidAsync(InitializePushNotificationResultCallbackHandlerFunction,
                                                                     _thisDotNetRef,
                                                                     nameof(HandleJSPushNotification));

                _handlePushNotificationCallbackInitialized = true;
            }

            // The final step; it takes its own subscribe lock while the setup lock is still held.
            await SubscribeUserToPushAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "InitializePushNotificationsAsync: {Message}", ex.Message);
        }
        finally
        {
            _initializePushNotificationsLock.Release();
        }
    }

    /// <summary>
    /// Handle <see cref="AcsTokenMessage"/>.
    /// </summary>
    /// <param name="o"><see cref="object"/>.</param>
    /// <param name="message"><see cref="AcsTokenMessage"/>.</param>
    private async void HandleAcsTokenMessage(object o, AcsTokenMessage message)
    {
        // A token triggers registration only when the user id changes, so repeated tokens for the
        // same user do nothing; revocation clears the id, and registration is blocked until a new
        // token arrives.
        if (message.Type == AcsTokenMessageType.TokenAvailable)
        {
            if (_acsUserId != message.AcsUserId)
            {
                _acsUserId = message.AcsUserId;
                await RegisterPushSubscriptionAsync();
            }
        }
        else if (message.Type == AcsTokenMessageType.TokenRevoked)
        {
            _acsUserId = string.Empty;
        }
    }

    /// <summary>
    /// Handle <see cref="AppConfigurationMessage"/>.
    /// </summary>
    /// <param name="o"><see cref="object"/>.</param>
    /// <param name="message"><see cref="AppConfigurationMessage"/>.</param>
    private async void HandleAppConfigurationMessage(object o, AppConfigurationMessage message)
    {
        // The flag is checked before any key lookup, so no server request is made while the
        // feature is off.
        if (!(await _appConfigurationService.IsEnabledAsync("WebPushNotifications")))
        {
            _logger.LogInformation("Web push notifications Feature Flag is disabled. Skipping web push notifications initialization");
            return;
        }

        // A locally configured key is preferred, and the server is asked only when that is empty;
        // an empty result leaves CanUseWebPushNotificationsAsync false, so every push entry point
        // returns early.
        _webPushPublicKey = !string.IsNullOrEmpty(_settingsProvider.PushNotificationSettings.WebPushPublicKey) ?
                                _settingsProvider.PushNotificationSettings.WebPushPublicKey
                                :
                                await _pushWebProvider.GetWebPushPublicKeyAsync(WhiteLabelling.WhiteLabelling.ApplicationId);

        if (string.IsNullOrEmpty(_webPushPublicKey))
        {
            _logger.LogInformation("No valid key found for web push notifications. Skipping web push notifications initialization");
            return;
        }

        await InitializePushNotificationsAsync(promptForPermission: false);
    }

    #endregion

    #region Update JS Handlers

    /// <summary>
    /// Update JS Service worker with the ChatService state.
    /// </summary>
    /// <param name="o"><see cref="object"/>.</param>
    /// <param name="chatServiceMessage"><see cref="ChatServiceMessage"/>.</param>
    private async void HandleChatServiceMessage(object o, ChatServiceMessage chatServiceMessage)
    {
        // Only ReadyForUse is forwarded; with default null handling the JSON is
        // {"chatServiceState":{"isReady":true},"currentChatThread":null}.
        if (chatServiceMessage.Type == ChatServiceMessageType.ReadyForUse)
        {
            var data = new OnsightNowChatServiceMessageData
            {
                ChatServiceState = new ChatServiceState
                {
                    IsReady = true
                }
            };

            var dataSerialized = JsonConvert.SerializeObject(data, _jsonSerializerSettings);

            await _jsWasmPushNotificationService.InvokeVoidAsync(HandleChatServiceMessageFunction, dataSerialized);
        }
    }

    /// <summary>
    /// Update JS Service worker with the CallService state.
    /// </summary>
    /// <param name="o"><see cref="object"/>.</param>
    /// <param name="callServiceMessage"><see cref="CallServiceMessage"/>.</param>
    private async void HandleCallServiceMessage(object o, CallServiceMessage callServiceMessage)
    {
        // Same pattern for calls: {"callServiceState":{"isReady":true},"activeCallState":null}.
        if (callServiceMessage.Type == CallServiceMessageType.ReadyForUse)
        {
            var data = new OnsightNowCallServiceMessageData
            {
                CallServiceState = new CallServiceState
                {
                    IsReady = true
                }
            };

            var dataSerialized = JsonConvert.SerializeObject(data, _jsonSerializerSettings);

            await _jsWasmPushNotificationService.InvokeVoidAsync(HandleCallServiceMessageFunction, dataSerialized);
        }
    }

    /// <summary>
    /// Update JS Service worker with the chat service state.
    /// </summary>
    private async void HandleChatThreadIdChanged()
    {
        // Fills only currentChatThread and leaves chatServiceState null, so JS receives one
        // message shape for both readiness and thread changes.
        var data = new OnsightNowChatServiceMessageData
        {
            CurrentChatThread = new CurrentChatThread
            {
                CurrentChatThreadId = _chatService.ChatThreadId
            }
        };

        var dataSerialized = JsonConvert.SerializeObject(data, _jsonSerializerSettings);

        await _jsWasmPushNotificationService.InvokeVoidAsync(HandleChatServiceMessageFunction, dataSerialized);
    }

    /// <summary>
    /// Update JS Service worker with the call service state.
    /// </summary>
    private async void HandleIsCallActiveChanged()
    {
        // Fills only activeCallState, e.g.
        // {"callServiceState":null,"activeCallState":{"isCallActive":true}}.
        var data = new OnsightNowCallServiceMessageData
        {
            ActiveCallState = new ActiveCallState
            {
                IsCallActive = _callService.IsCallActive
            }
        };

        var dataSerialized = JsonConvert.SerializeObject(data, _jsonSerializerSettings);

        await _jsWasmPushNotificationService.InvokeVoidAsync(HandleCallServiceMessageFunction, dataSerialized);
    }

    #endregion
}

/// <summary>
/// OnsightNow Notification setup data.
/// </summary>
internal sealed class OnsightNowNotificationSetupMessageData
{
    /// <summary>
    /// Serialized as notificationIcon by the camelCase resolver; empty unless set before
    /// serialization.
    /// </summary>
    public string NotificationIcon { get; set; } = string.Empty;
}

/// <summary>
/// OnsightNow ChatService message data.
/// </summary>
internal sealed class OnsightNowChatServiceMessageData
{
    /// <summary>
    /// Each message fills one of these two members and leaves the other null.
    /// </summary>
    public ChatServiceState? ChatServiceState { get; set; }

    public CurrentChatThread? CurrentChatThread { get; set; }
}

/// <summary>
/// OnsightNow CallService message data.
/// </summary>
internal sealed class OnsightNowCallServiceMessageData
{
    /// <summary>
    /// As with chat data, each call message fills one member and leaves the other null.
    /// </summary>
    public CallServiceState? CallServiceState { get; set; }

    public ActiveCallState? ActiveCallState { get; set; }
}

/// <summary>
/// OnsightNow ChatService state.
/// </summary>
internal sealed class ChatServiceState
{
    public bool IsReady { get; set; }
}

/// <summary>
/// OnsightNow CallService state.
/// </summary>
internal sealed class CallServiceState
{
    public bool IsReady { get; set; }
}

/// <summary>
/// OnsightNow current chat thread.
/// </summary>
internal sealed class CurrentChatThread
{
    /// <summary>
    /// Copied from the chat service's ChatThreadId each time it changes.
    /// </summary>
    public string CurrentChatThreadId { get; set; } = string.Empty;
}

/// <summary>
/// OnsightNow active call state.
/// </summary>
internal sealed class ActiveCallState
{
    /// <summary>
    /// Copied from the call service's IsCallActive each time it changes.
    /// </summary>
    public bool IsCallActive { get; set; }
}

#endregion

#region ScreenCapture

/// <summary>
/// <see cref="IScreenCaptureProvider"/> implementation for Wasm.
/// </summary>
public class WasmScreenCaptureProvider : ObservableObject, IScreenCaptureProvider
{
    /// <summary>
    /// State variable to indicate whether the screen capture is active or not.
    /// </summary>
    public bool IsStarted { get; } = false;

    /// <summary>
    /// Starts Screen Capture.
    /// </summary>
    public void Start(ScreenCaptureImageAvailableCallback callback)
    {
        // Screen capture is not available in this client; Start and Stop throw
        // NotSupportedException, and IsStarted is always false.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Stops Screen Capture.
    /// </summary>
    public void Stop()
    {
        // Throws regardless of state, since Start can never succeed.
        throw new NotSupportedException();
    }
}

#endregion
