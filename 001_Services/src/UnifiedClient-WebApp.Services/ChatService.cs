/*
 * Keeps the signed-in user's chat threads and messages in step across three sources: a REST back
 * end, the Azure Communication Services chat SDK and a SignalR hub. It exposes them to the UI as
 * observable properties. An ACS token message starts it up: it builds the SDK client, connects the
 * hub with its handlers, loads the thread list over HTTP and preloads recent messages; a revoke
 * message cancels work and clears that state. Hub events refresh the matching ChatThread in
 * ChatThreads, while the public methods create, open, extend or delete threads and broadcast
 * through the hub. All network calls share one cancellation token source, and most public
 * operations first require the Idle state, a chat client and a user id.
 */
using Azure;
using Azure.Communication;
using Azure.Communication.Chat;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Chat;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Selrodex.UnifiedClient.Utility.Helpers;
using System.Diagnostics.CodeAnalysis;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services
{
    public partial class ChatService : ServiceBase<ChatNotificationCode>, IChatService, IDisposable
    {
        /// <summary>
        /// Context key under which the open thread id is persisted; it is read in InitializeAsync
        /// and written in OnChatThreadIdChanged.
        /// </summary>
        private const string StateManagerContext = "chat";
        /// <summary>
        /// Hub name handed to BuildHubProxy together with the "ACS_API" connection name.
        /// </summary>
        private const string chatHub = "chatHub";
        /// <summary>
        /// Topic sent when a caller passes a blank or whitespace topic to thread creation.
        /// </summary>
        private const string NoTopic = "<topic-not-set>";
        /// <summary>
        /// Relative path on the named HTTP client: POST creates a thread and DELETE removes one.
        /// The paths below are either sent relative or joined to BaseAddress by string
        /// concatenation.
        /// </summary>
        private const string chatThreadEndpoint = "api/chatthread";
        private const string getChatHistoryListEndpoint = "api/chatthread/GetChatHistoryList";
        private const string getChatHistoryEndpoint = "api/chatthread/GetChatHistory";
        private const string addParticipantsToChatEndpoint = "api/chatthread/AddParticipants";
        private const string updateNewMessageCountEndpoint = "api/chatthread/UpdateNewMessageCount";

        /// <summary>
        /// Named client "CHAT_SERVICE_API" from the factory; every REST call in this class goes
        /// through it.
        /// </summary>
        private readonly HttpClient _client;
        private readonly IHubConnectionProvider _hubConnectionProvider;
        private readonly IContactsServiceSingleton _contactsServiceSingleton;
        private readonly ICallService _callService;
        private readonly IAcsAccessTokenService _acsAccessTokenService;
        private readonly IStateManager _stateManagerService;
        private readonly IAppLifecycleService _appLifecycleService;
        private readonly ILogger<ChatService> _logger;
        /// <summary>
        /// Cancelled by ShutdownAsync and replaced by StartUpAsync, so the service can start again
        /// after a revoke. _cancellationToken copies its token and must be reassigned whenever the
        /// source is.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;
        private bool _disposedValue;
        /// <summary>
        /// Assigned only in StartUpAsync when the user id is not blank; CreateChatThreadAsync
        /// returns null while it is unset.
        /// </summary>
        private CommunicationUserIdentifier User { get; set; }
        /// <summary>
        /// Either injected through the constructor or built once by CreateChatClient. It is set to
        /// null on shutdown, so the next start-up builds a client with the new token.
        /// </summary>
        private ChatClient? _chatClient;

        /// <summary>
        /// Created in InitChatHubAsync and stopped, disposed and set to null on shutdown; every
        /// method that sends through the hub checks it for null first.
        /// </summary>
        private HubConnectionProxy? _hubProxy;
        /// <summary>
        /// Hub method names used both to register incoming handlers and to send outgoing calls, so
        /// both directions share one string per event.
        /// </summary>
        private static class ChatHub
        {
            public static readonly string DeleteChat = "DeleteChat";
            public static readonly string ChatThreadUpdated = "ChatThreadUpdated";
            public static readonly string ParticipantJoined = "ParticipantJoined";
            public static readonly string ReceiveMessage = "ReceiveMessage";
            public static readonly string SendMessageWithMessage = "SendMessageWithMessage";
        }

        /// <summary>
        /// Read-only public access to the private endpoint paths.
        /// </summary>
        public static string ChatThreadEndpoint => chatThreadEndpoint;
        public static string GetChatHistoryListEndpoint => getChatHistoryListEndpoint;
        public static string GetChatHistoryEndpoint => getChatHistoryEndpoint;
        public static string GetAddParticipantsToChatEndpoint => addParticipantsToChatEndpoint;
        public static string UpdateNewMessageCountEndpoint => updateNewMessageCountEndpoint;

        /// <summary>
        /// ObservableProperty generates a public property with change notification from each field.
        /// State is the lifecycle that CommonStateCheckPassed requires to be Idle.
        /// </summary>
        [ObservableProperty]
        private ChatServiceState state;

        /// <summary>
        /// Id of the thread open in the UI, or empty when none is open; every change is persisted
        /// through OnChatThreadIdChanged.
        /// </summary>
        [ObservableProperty]
        private string _chatThreadId;

        [ObservableProperty]
        private string _chatThreadTopic = string.Empty;

        /// <summary>
        /// SetCurrentChatThreadAsync points this at the open thread's own Messages list, so inserts
        /// into that list show up here. Because the reference does not change, the code raises
        /// ChatMessages change notifications by hand.
        /// </summary>
        [ObservableProperty]
        private List<ChatMessage> _chatMessages = new List<ChatMessage>();

        [ObservableProperty]
        private List<ChatParticipant> _participantList = new List<ChatParticipant>();

        [ObservableProperty]
        private string chatApiVersion = string.Empty;

        /// <summary>
        /// Mutated in place by Add, Remove, Clear and field edits, which the generated setter
        /// cannot see, so the code raises OnPropertyChanged(nameof(ChatThreads)) by hand after each
        /// change.
        /// </summary>
        [ObservableProperty]
        private List<ChatThread> _chatThreads = new List<ChatThread>();

        [ObservableProperty]
        private string _acsUserId = string.Empty;
        [ObservableProperty]
        private string _name = string.Empty;

        /// <summary>
        /// Set at start-up to the thread with the latest activity, then to each thread that is
        /// opened or left through InactivateCurrentChatAsync.
        /// </summary>
        [ObservableProperty]
        private string _mostRecentChatThreadId;

        /// <summary>
        /// Sum of NewMessageCount over all threads, recomputed by UpdateTotalNewMessageCount after
        /// any count may have changed.
        /// </summary>
        [ObservableProperty]
        private int _totalNewMessageCount;
        /// <summary>
        /// Non-null only while PreloadChatMessagesAsync runs. While a thread is in it, the
        /// on-demand loaders skip that thread and leave its first page to the preload.
        /// </summary>
        private List<ChatThread> _preloadChatThreads;

        /// <summary>
        /// True once ShutdownAsync has cancelled the current source. Checked after each awaited
        /// network call to drop results that arrive after shutdown.
        /// </summary>
        private bool CancellationRequested => _cancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// The optional ChatClient lets a prebuilt client be supplied; when one is supplied,
        /// CreateChatClient keeps it and builds none.
        /// </summary>
        public ChatService(IBaseServices baseServices, IHttpClientFactory httpClientFactory,
            IHubConnectionProvider hubConnectionProvider,
            IContactsServiceSingleton contactsServiceSingleton,
            ICallService callService,
            IAcsAccessTokenService acsAccessTokenService,
            IStateManager stateManagerService,
            IAppLifecycleService appLifecycleService,
            ILogger<ChatService> logger,
            ChatClient? chatClient = null)
            : base(baseServices)
        {
            // Initializing lasts until InitializeAsync sets Idle after reading the persisted
            // thread id.
            State = ChatServiceState.Initializing;
            _client = httpClientFactory.CreateClient("CHAT_SERVICE_API");
            _hubConnectionProvider = hubConnectionProvider;
            _contactsServiceSingleton = contactsServiceSingleton;
            _callService = callService;
            _acsAccessTokenService = acsAccessTokenService;
            _stateManagerService = stateManagerService;
            _appLifecycleService = appLifecycleService;
            _logger = logger;
            _chatClient = chatClient;

            // The first token source is created here; StartUpAsync replaces it only if a shutdown
            // has cancelled it.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            // InitializeAsync is started, not awaited, and its task is kept in Initialization.
            // Messenger handlers are registered only when it reaches RegisterEvents, after the
            // persisted thread id has been read.
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// With disposing true this returns at once and leaves _disposedValue false. Only the
        /// finalizer path (disposing false) disposes the token source and marks the instance
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    return;
                }

                _cancellationTokenSource.Dispose();
                _disposedValue = true;
            }
        }

        ~ChatService()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registers this instance as recipient of three message types: token messages drive
        /// start-up and shutdown, call messages open a meeting's chat, and push notification
        /// messages route taps on chat notifications.
        /// </summary>
        private void RegisterEvents()
        {
            this.MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);
            this.MessengerService.Register<CallMessage>(this, HandleCallMessage);
            this.MessengerService.Register<PushNotificationChatMessage>(this, HandlePushNotificationChatMessage);
        }
        /// <summary>
        /// Async void to fit the messenger handler signature. TokenAvailable starts the service
        /// with the token's user id, token and display name, TokenRevoked shuts it down, and any
        /// other type is ignored.
        /// </summary>
        private async void HandleAcsTokenMessage(object o, AcsTokenMessage acsTokenMessage)
        {
            if (acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
            {
                await StartUpAsync(acsTokenMessage.AcsUserId, acsTokenMessage.AcsAccessToken, acsTokenMessage.AcsDisplayName);
            }
            else if (acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked)
            {
                await ShutdownAsync();
            }
        }

        private async void HandleCallMessage(object o, CallMessage callMessage)
        {
            if (callMessage.Type == CallMessageType.StateChanged)
            {
                // Reacts only to a call that becomes Connected with a non-blank MeetingId. It
                // passes activateChat false, so the meeting's thread is found or created but not
                // opened.
                if (callMessage.State == CallState.Connected && !string.IsNullOrWhiteSpace(_callService.ActiveCallInfo.MeetingId) )
                {
                    await StartCallChatAsync(_callService.ActiveCallInfo.Topic, false);
                }
            }
        }

        private async void HandlePushNotificationChatMessage(object o, PushNotificationChatMessage message)
        {
            // Acts only on GoToThread for a thread other than the one already open; a tap for the
            // open thread raises nothing.
            if (message.Type == PushNotificationChatActionMessageType.GoToThread && 
                message.ChatPushNotificationContext.ChatThreadId != ChatThreadId)
            {
                // Starts from the inactive-thread code and upgrades it when the pushed thread is
                // the active call's chat. GetCurrentCallChatThreadIdAsync may itself create that
                // thread as it looks it up.
                ChatNotificationCode code = ChatNotificationCode.ChatMessageFromPushNotificationForInactiveCallChatThread;
                if (_callService.IsCallActive)
                {
                    if (await GetCurrentCallChatThreadIdAsync(string.Empty) == message.ChatPushNotificationContext.ChatThreadId)
                    {
                        code = ChatNotificationCode.ChatMessageFromPushNotificationForActiveCallChatThread;
                    }
                }
                NotificationHelper.RaiseNormal(code, message.ChatPushNotificationContext);
            }
        }

        /// <summary>
        /// Runs the start-up sequence: reset cancellation, record the user, build the SDK client,
        /// connect the hub, load thread summaries, sum unread counts, go Idle, then preload
        /// messages. A blank user id or any exception sets State to Error and raises a notification
        /// instead.
        /// </summary>
        private async Task StartUpAsync(string acsUserId, string acsAccessToken, string acsDisplayName)
        {
            // A source cancelled by an earlier shutdown cannot be reused, so a fresh one is
            // created before any network call uses _cancellationToken.
            if (CancellationRequested)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationToken = _cancellationTokenSource.Token;
            }

            _logger.LogInformation("ChatService - starting up");
            State = ChatServiceState.RetrievingChatHistory;
            AcsUserId = acsUserId;
            ChatApiVersion = _acsAccessTokenService.ChatApiVersion;
           
            // User and Name are set only on this path; on the blank-id path the service keeps no
            // identity.
            if (!string.IsNullOrWhiteSpace(AcsUserId))
            {
                User = new CommunicationUserIdentifier(AcsUserId);
                Name = acsDisplayName;
                try
                {
                    // The thread list must be loaded before the unread counts are summed,
                    // MostRecentChatThreadId is chosen and preload starts, since all three read
                    // ChatThreads.
                    CreateChatClient(acsAccessToken);
                    await InitChatHubAsync();
                    await GetChatHistoryListAsync();
                    UpdateTotalNewMessageCount();

                    // On app deactivation the open chat is closed; ShutdownAsync removes the same
                    // method group.
                    _appLifecycleService.SetOnDeactivated(OnDeactivatedAsync);

                    // Idle is set before ReadyForUse is sent, so calls made in response pass
                    // CommonStateCheckPassed.
                    State = ChatServiceState.Idle;

                    // Picks the thread with the newest LastActivityUtc. For example, threads last
                    // active an hour ago and yesterday yield the first; with no threads the result
                    // is null.
                    MostRecentChatThreadId = ChatThreads.OrderByDescending(x=> x.LastActivityUtc).FirstOrDefault()?.ChatThreadId;
                    // ReadyForUse is sent only on browser, iOS and Android; other platforms get no
                    // ready message.
                    if (OperatingSystem.IsBrowser() || OperatingSystem.IsIOS() || OperatingSystem.IsAndroid())
                    {
                        MessengerService.Send(new ChatServiceMessage(ChatServiceMessageType.ReadyForUse));
                    }

                    // Preload runs after the service is Idle and ready, so other calls can run
                    // while older messages load.
                    await PreloadChatMessagesAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "ChatService::StartUpAsync: {ExceptionMessage}", ex.Message);
                    NotificationHelper.RaiseError(ChatNotificationCode.InitializationError);
                    State = ChatServiceState.Error;
                }
            }
            else
            {
                _logger.LogError("ChatService::StartUpAsync: invalid null or empty user id");
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidUserid);
                State = ChatServiceState.Error;
            }

            _logger.LogInformation("ChatService - start up complete, State={State}", State);
        }

        /// <summary>
        /// Async void wrapper that matches the deactivation callback type; the same method group is
        /// used for both SetOnDeactivated and RemoveOnDeactivated.
        /// </summary>
        private async void OnDeactivatedAsync() => await InactivateCurrentChatAsync();

        /// <summary>
        /// Cancels first, so in-flight HTTP and hub calls see cancellation and their
        /// CancellationRequested checks stop before touching state being cleared. It then tears
        /// down the hub and resets identity and thread data.
        /// </summary>
        private async Task ShutdownAsync()
        {
            _cancellationTokenSource.Cancel();

            State = ChatServiceState.ShuttingDown;
            if (_hubProxy != null)
            {
                await _hubProxy.StopAsync();
                await _hubProxy.DisposeAsync();
                _hubProxy = null;
            }

            _appLifecycleService.RemoveOnDeactivated(OnDeactivatedAsync);

            AcsUserId = string.Empty;
            Name = string.Empty;
            ChatThreadId = string.Empty;
            // The list is cleared in place, so the change notification is raised by hand.
            ChatThreads.Clear();
            OnPropertyChanged(nameof(ChatThreads));
            // With the client gone, the next StartUpAsync reaches the builder in CreateChatClient
            // again, which skips building while a client exists.
            _chatClient = null;
            // Ends in Idle, although CommonStateCheckPassed still fails afterwards because the
            // client and user id are gone.
            State = ChatServiceState.Idle;
        }

        /// <summary>
        /// Registers the four hub event handlers before starting the connection. If HubConnection
        /// is null the handlers are skipped, but StartAsync is still called on the proxy.
        /// </summary>
        private async Task InitChatHubAsync()
        {
            _hubProxy = _hubConnectionProvider.BuildHubProxy("ACS_API", chatHub);

            _hubProxy.HubConnection?.On<string>(ChatHub.ReceiveMessage, async (chatThreadId) =>
            {
                _logger.LogDebug("chatHub: ReceiveMessage");
                await HandleReceiveMessageAsync(chatThreadId);
            });
            _hubProxy.HubConnection?.On<string>(ChatHub.ParticipantJoined, async (chatThreadId) =>
            {
                _logger.LogDebug("chatHub: ParticipantJoined {ChatThreadId}", chatThreadId);
                await HandleParticipantJoinedAsync(chatThreadId);
            });
            // The id list sent with DeleteChat is received but not used; only the thread id drives
            // removal.
            _hubProxy.HubConnection?.On<string, List<string>>(ChatHub.DeleteChat, async (chatThreadId, ids) =>
            {
                _logger.LogDebug("chatHub: DeleteChat {ChatThreadId}", chatThreadId);
                await HandleDeleteMessageByThreadAsync(chatThreadId);
            });
            _hubProxy.HubConnection?.On<string>(ChatHub.ChatThreadUpdated, async chatThreadId =>
            {
                await HandleChatThreadUpdated(chatThreadId);
            });

            try
            {
                // Only cancellation is swallowed; any other start failure propagates to
                // StartUpAsync, whose catch sets State to Error.
                await _hubProxy.StartAsync(_cancellationToken);
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("chatHub: StartAsync cancelled");
            }
        }

        /// <summary>
        /// For the open thread it fetches new messages and resets the server's unread count to 0.
        /// For any other thread it first refreshes the summary from the server (last message,
        /// activity, unread count) and then loads that thread's messages.
        /// </summary>
        private async Task HandleReceiveMessageAsync(string chatThreadId)
        {
            if (this.ChatThreadId == chatThreadId)
            {
                await GetLatestChatMessagesForChatAsync(chatThreadId);
                await UpdateNewMessageCountAsync(chatThreadId, 0);
            }
            else
            {
                await UpdateChatThreadAsync(chatThreadId);
                await GetLatestChatMessagesForChatAsync(chatThreadId);
            }

            // Recomputed after either path, since both may change a thread's NewMessageCount.
            UpdateTotalNewMessageCount();
        }

        private async Task HandleChatThreadUpdated(string chatThreadId)
        {
            await UpdateChatThreadAsync(chatThreadId);
            UpdateTotalNewMessageCount();
        }

        /// <summary>
        /// Sums every thread's unread count, for example 2, 0 and 5 give 7; an empty list gives 0.
        /// </summary>
        private void UpdateTotalNewMessageCount()
        {
            int count = 0;
            ChatThreads.ForEach(x=> count += x.NewMessageCount);
            this.TotalNewMessageCount = count;
        }

        /// <summary>
        /// Copies the server's last message, activity time and unread count onto the known thread.
        /// It does nothing when the history fetch fails or the thread is not in ChatThreads, and
        /// raises a notification only when a value actually differs.
        /// </summary>
        private async Task UpdateChatThreadAsync(string chatThreadId)
        {
            ChatHistory? chatHistory = await GetChatHistoryAsync(chatThreadId);
            if (chatHistory == null)
            {
                return;
            }

            ChatThread? chatThread = ChatThreads.Find(ct => ct.ChatThreadId == chatThreadId);
            if (chatThread == null)
            {
                return;
            }

            if (chatThread.LastMessage != chatHistory.LastMessage ||
                chatThread.LastActivityUtc != chatHistory.LastActivityUtc ||
                chatThread.NewMessageCount != chatHistory.NewMessageCount)
            {
                chatThread.LastMessage = chatHistory.LastMessage;
                chatThread.LastActivityUtc = chatHistory.LastActivityUtc;
                chatThread.NewMessageCount = chatHistory.NewMessageCount;
                OnPropertyChanged(nameof(ChatThreads));
            }
        }

        /// <summary>
        /// Adds the thread when it is unknown, for example one another user just created with us,
        /// or refreshes topic and participants when it is known. Returns false only when the
        /// history fetch fails.
        /// </summary>
        private async Task<bool> HandleParticipantJoinedAsync(string chatThreadId)
        {
            ChatHistory? chatHistory = await GetChatHistoryAsync(chatThreadId);
            if (chatHistory != null)
            {
                ChatThread? chatThread = ChatThreads.Find(ct => ct.ChatThreadId == chatThreadId);
                if (chatThread == null)
                {
                    chatThread = new ChatThread(chatHistory);
                    ChatThreads.Add(chatThread);
                }
                else
                {
                    chatThread.Topic = chatHistory.Topic;
                    // A new list is built from the history's participants, so ParticipantList and
                    // this thread share that new list only after the mirror step below.
                    chatThread.Participants =
                        new List<ChatParticipant>(chatHistory.GetChatParticipantList());
                }

                // When the joined thread is the open one, the current topic and participant list
                // are refreshed too.
                if (chatThreadId == ChatThreadId && chatThread != null)
                {
                    ChatThreadTopic = chatThread.Topic;
                    ParticipantList = chatThread.Participants;
                }

                OnPropertyChanged(nameof(ChatThreads));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns without building when the user id or token is empty or a client already exists,
        /// including an injected one.
        /// </summary>
        private void CreateChatClient(string acsAccessToken)
        {
            if (string.IsNullOrEmpty(this.AcsUserId) || string.IsNullOrEmpty(acsAccessToken) ||
                _chatClient != null)
            {
                return;
            }

            #pragma warning disable VSTHRD103
            // The credential starts with the given token and refreshes it proactively through the
            // token service. The synchronous refresher blocks on the same async refresh call that
            // the async refresher awaits.
            CommunicationTokenCredential communicationTokenCredential = new CommunicationTokenCredential(
                new CommunicationTokenRefreshOptions(true, cancellationToken =>
                {
                    return _acsAccessTokenService.RefreshAcsAccessToken().Result;
                })
                {
                    InitialToken = acsAccessToken,
                    AsyncTokenRefresher = async cancellationToken =>
                    {
                        return await _acsAccessTokenService.RefreshAcsAccessToken();
                    }
                });
            #pragma warning restore VSTHRD103

            // The ACS endpoint comes from the token service, the same source as the token.
            _chatClient = new ChatClient(_acsAccessTokenService.AcsEndpoint, communicationTokenCredential);
        }

        /// <summary>
        /// Needs the SDK client, the user and the hub proxy, and returns null without any request
        /// if one is missing. It creates the thread through the back end, then adds it locally and
        /// announces it on the hub.
        /// </summary>
        private async Task<ChatThread?> CreateChatThreadAsync(string topic, List<Participant> participantList,
            string? groupId = null)
        {
            if (_chatClient == null || User == null || _hubProxy == null)
            {
                return null;
            }
            
            CreateChatThreadRequest createReq = new CreateChatThreadRequest()
            {
                Participants = participantList,
                Topic = topic,
                GroupId = groupId
            };

            // make sure initiator is included with the proper name
            Participant? initiator = createReq.Participants.FirstOrDefault(p => p?.Id == User.Id, null);
            // Ensures the current user is in the request under their own display name. This edits
            // the caller's participant list, adding an entry or overwriting the existing display
            // name.
            if (initiator == null)
            {
                createReq.Participants.Add(new Participant()
                {
                    DisplayName = this.Name,
                    Id = this.User.Id
                });
            }
            else
            {
                initiator.DisplayName = this.Name;
            }

            var httpReqMsg = new HttpRequestMessage(HttpMethod.Post, chatThreadEndpoint)
            {
                Content = new StringContent(
                    JsonSerializer.Serialize(createReq),
                    Encoding.UTF8, "application/json")
            };
            // StringContent sets "application/json; charset=utf-8"; this replaces it with a bare
            // "application/json" header.
            httpReqMsg.Content.Headers.ContentType = new("application/json");
            
            try
            {
                HttpResponseMessage httpResponse = await _client.SendAsync(httpReqMsg, _cancellationToken);
                if (CancellationRequested)
                {
                    return null;
                }
                httpResponse.EnsureSuccessStatusCode();
                ChatHistory? chatHistory = await httpResponse.Content.ReadFromJsonAsync<ChatHistory>();
                if (chatHistory != null)
                {
                    // If the returned thread is already known it is returned as is, with no hub
                    // broadcast. A new thread is added and ParticipantJoined is sent so other
                    // clients run HandleParticipantJoinedAsync for it.
                    ChatThread? chatThreadModel = ChatThreads.Find(ct => ct.ChatThreadId == chatHistory.ChatThreadId);
                    if (chatThreadModel == null)
                    {
                        chatThreadModel = new ChatThread(chatHistory);
                        ChatThreads.Add(chatThreadModel);
                        OnPropertyChanged(nameof(ChatThreads));
                        if (_hubProxy.HubConnection != null)
                        {
                            await _hubProxy.HubConnection.SendAsync(ChatHub.ParticipantJoined,
                                chatThreadModel.ChatThreadId, _cancellationToken);
                        }
                    }
                    return chatThreadModel;
                }
            }
            catch (Exception exception)
            {
                // log error...
                _logger.LogError("ChatService::CreateChatThreadAsync: {ExceptionMessage}", exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Validates both arguments, sends through the SDK under the user's display name, clears
        /// the thread's draft, then relays the text on the hub with the send time. An exception
        /// from the SDK send is not caught here and reaches the caller.
        /// </summary>
        public async Task<bool> SendChatMessageAsync(string chatThreadId, string messageToSend)
        {
            if (!Helpers.Try(() =>
                {
                    Guard.IsNotNullOrWhiteSpace(chatThreadId, nameof(chatThreadId));
                    Guard.IsNotNullOrWhiteSpace(messageToSend, nameof(messageToSend));
                }))
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
                return false;
            }

            // Null when the thread is unknown or no chat client exists, in which case the method
            // returns false without sending.
            var chatClient =  GetOrCreateChatThreadClient(chatThreadId);
            if (chatClient != null && _hubProxy != null)
            {
                // The timestamp is taken before the SDK call, so the hub relay carries the moment
                // sending began.
                DateTimeOffset msgTimeUtc = DateTimeOffset.UtcNow;
                await chatClient.SendMessageAsync(messageToSend, ChatMessageType.Text, this.Name, _cancellationToken);
                if (CancellationRequested)
                {
                    return false;
                }

                SaveDraftChatMessage(chatThreadId, string.Empty);

                if (_hubProxy is { HubConnection: not null } && !string.IsNullOrEmpty(this.AcsUserId))
                {
                    string acsUserId = this.AcsUserId;
                    await _hubProxy.HubConnection.SendAsync(ChatHub.SendMessageWithMessage,
                        chatThreadId, messageToSend, acsUserId, msgTimeUtc, _cancellationToken);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads one older page unless the thread is already loading or still being preloaded, then
        /// returns whether more pages remain; unknown threads return false.
        /// </summary>
        public async Task<bool> GetPreviousPageOfChatMessagesForChatAsync(string chatThreadId)
        {
            if (!Helpers.Try(() =>
                {
                    Guard.IsNotNullOrWhiteSpace(chatThreadId, nameof(chatThreadId));
                }))
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
                return false;
            }

            await GetChatMessagesForChatIfNotLoadingAsync(chatThreadId, true);

            ChatThread? chatThread = this.ChatThreads.Find(x => x.ChatThreadId == chatThreadId);
            return chatThread?.MorePages ?? false;
        }

        /// <summary>
        /// Pages back until the oldest loaded message is not newer than date or no pages remain,
        /// then returns MorePages. For example, if the oldest message is from Monday and date is
        /// the previous Friday, pages load until a message from Friday or earlier arrives.
        /// </summary>
        public async Task<bool> GetChatMessagesForChatAsync(string chatThreadId, DateTimeOffset date)
        {
            ChatThread? chatThread = null;
            if (Helpers.Try(() =>
                {
                    Guard.IsNotNullOrWhiteSpace(chatThreadId, nameof(chatThreadId));
                }))
            {
                chatThread = ChatThreads.Find(x => x.ChatThreadId == chatThreadId);

                if (chatThread != null
                    && !chatThread.LoadingPage)
                {
                    if (_preloadChatThreads == null || !_preloadChatThreads.Contains(chatThread))
                    {
                        // Messages are kept in sequence order, so the first is the oldest. With no
                        // messages, FirstOrDefault gives null, the lifted comparison is false and
                        // no page is loaded.
                        while (chatThread.Messages.FirstOrDefault()?.CreatedOn > date
                               && chatThread.MorePages)
                        {
                            await GetChatMessagesForChatAsync(chatThreadId, true);
                        }
                    }
                }
            }
            else
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
            }

            return chatThread?.MorePages??false;

        }

        /// <summary>
        /// Loads only when the thread is known, not already loading and not in the preload set;
        /// otherwise it returns false without any request.
        /// </summary>
        private async Task<bool> GetChatMessagesForChatIfNotLoadingAsync(string chatThreadId, bool addPage = false)
        {
            bool changes = false;

            ChatThread? chatThread = ChatThreads.Find(x => x.ChatThreadId == chatThreadId);
            if (chatThread != null
                && !chatThread.LoadingPage)
            {
                // if in preload lets skip this
                if (_preloadChatThreads == null || !_preloadChatThreads.Contains(chatThread))
                {
                    changes = await GetChatMessagesForChatAsync(chatThreadId, addPage);
                }
            }
            return changes;
        }

        /// <summary>
        /// Marks the thread as loading for the duration of the fetch and clears the flag in
        /// finally, even on error. Exceptions are logged and swallowed, and the method returns
        /// false.
        /// </summary>
        private async Task<bool> GetChatMessagesForChatAsync(string chatThreadId, bool addPage = false)
        {
            bool changes = false;

            ChatThread? chatThread = ChatThreads.Find(x => x.ChatThreadId == chatThreadId);
            if(chatThread != null)
            {
                try
                {
                    chatThread.LoadingPage = true;

                    var chatClient = GetOrCreateChatThreadClient(chatThreadId);
                    
                    if (chatClient != null && chatThread != null)
                    {
                        changes = await GetChatMessagesForChatInternalAsync(chatClient, chatThread, addPage);
                    }

                }
                catch (Exception ex)
                {
                    _logger.LogError("ChatService::GetChatMessagesForChatAsync: {ExceptionMessage}", ex.Message);
                }
                finally
                {
                    chatThread.LoadingPage = false;
                }
            }

            return changes;
        }

        /// <summary>
        /// On first use it opens a pageable of messages from one minute before LastUpdateUtc,
        /// primes its page enumerator and forces addPage, so the first page is consumed at once.
        /// Later calls with addPage consume the current page and advance. Returns false only on
        /// cancellation right after the pageable is created.
        /// </summary>
        private async Task<bool> GetChatMessagesForChatInternalAsync(ChatThreadClient chatThreadClient, ChatThread chatThread,
            bool addPage)
        {
            DateTimeOffset now = DateTime.UtcNow;
            bool changes = false;

            if (chatThread.PreviousPageEnumerator == null)
            {
                AsyncPageable<ChatMessage> messages =
                    chatThreadClient.GetMessagesAsync(chatThread.LastUpdateUtc - TimeSpan.FromMinutes(1), _cancellationToken);
                if (CancellationRequested)
                {
                    return false;
                }

                if (messages != null)
                {
                    chatThread.PreviousPageEnumerator = messages.AsPages().GetAsyncEnumerator();
                    // MorePages is true when the enumerator holds a page that has not yet been
                    // processed.
                    chatThread.MorePages = await chatThread.PreviousPageEnumerator.MoveNextAsync();
                    addPage = true;
                }
            }

            if (addPage && chatThread.MorePages)
            {
                if (chatThread.PreviousPageEnumerator?.Current != null)
                {
                    changes = ProcessChatMessagePage(chatThread, chatThread.PreviousPageEnumerator.Current);
                    // The enumerator advances after processing, so MorePages always means another
                    // unprocessed page is waiting.
                    chatThread.MorePages = await chatThread.PreviousPageEnumerator.MoveNextAsync();
                }

                // The time captured at entry becomes the lower bound, minus one minute, of later
                // fetches for newer messages.
                chatThread.LastUpdateUtc = now;

                if (changes)
                {
                    // Message and thread notifications are raised only when the page changed the
                    // open thread.
                    if (chatThread.ChatThreadId == ChatThreadId)
                    {
                        OnPropertyChanged(nameof(ChatMessages));
                        OnPropertyChanged(nameof(ChatThreads));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requires both a known thread and a thread client; otherwise nothing is fetched.
        /// </summary>
        private async Task GetLatestChatMessagesForChatAsync(string chatThreadId)
        {
            ChatThread? chatThread = ChatThreads.Find(x => x.ChatThreadId == chatThreadId);
            var chatClient = GetOrCreateChatThreadClient(chatThreadId);
            if (chatClient != null && chatThread != null)
            {
                await GetLatestChatMessageForChatInternalAsync(chatClient, chatThread);
            }
        }

        /// <summary>
        /// A thread whose pages were never opened, or whose LastUpdateUtc is still the initial
        /// value, goes through the paged loader. Otherwise messages since one minute before
        /// LastUpdateUtc are read, and the loop stops at the first one ProcessChatMessage rejects.
        /// That happens at an already known message and also at any non-text message.
        /// </summary>
        private async Task GetLatestChatMessageForChatInternalAsync(ChatThreadClient chatThreadClient, ChatThread chatThread)
        {
         
            // if we have never loaded the messages then load them
            if (chatThread.PreviousPageEnumerator == null || chatThread.LastUpdateUtc <= ChatThread.InitialDateTimeOffset)
            {
                await GetChatMessagesForChatIfNotLoadingAsync(chatThread.ChatThreadId);
            }
            else
            {
                AsyncPageable<ChatMessage> newMessages =
                    chatThreadClient.GetMessagesAsync(chatThread.LastUpdateUtc - TimeSpan.FromMinutes(1), _cancellationToken);
                await foreach (var message in newMessages)
                {
                    if (!ProcessChatMessage(chatThread, message))
                    {
                        // once we find one that already exists we can stop
                        break;
                    }
                }

                // LastUpdateUtc moves to the thread's last activity only when messages exist and
                // an activity time is known; otherwise it keeps its value.
                if (chatThread.Messages.Count > 0)
                {
                    if (chatThread.LastActivityUtc != null)
                    {
                        chatThread.LastUpdateUtc =chatThread.LastActivityUtc.Value;
                    }
                }

                // Notifications are raised for the open thread even when no new message was added.
                if (chatThread.ChatThreadId == ChatThreadId)
                {
                    OnPropertyChanged(nameof(ChatMessages));
                    OnPropertyChanged(nameof(ChatThreads));
                }
            }
        }

        /// <summary>
        /// Uses a non-short-circuit OR, so every message in the page is processed; the result is
        /// true if any was new.
        /// </summary>
        private static bool ProcessChatMessagePage(ChatThread chatThread, Page<ChatMessage> page)
        {
            bool foundNew = false;
            foreach (var chatMessage in page.Values)
            {
                foundNew |= ProcessChatMessage(chatThread, chatMessage);
            }

            return foundNew;
        }

        /// <summary>
        /// Inserts only text messages whose Id is not already present; duplicates and other types
        /// return false. A newer CreatedOn also updates LastActivityUtc and LastMessage, but when
        /// LastActivityUtc is null the lifted comparison is false and neither is set.
        /// </summary>
        private static bool ProcessChatMessage(ChatThread chatThread, ChatMessage message)
        {
            bool found = false;
            if ((message.Type == ChatMessageType.Text) && chatThread.Messages.All(x => x.Id != message.Id))
            {
                InsertInSequenceOrder(chatThread, message);
                found = true;
                if (message.CreatedOn > chatThread.LastActivityUtc)
                {
                    chatThread.LastActivityUtc = message.CreatedOn;
                    chatThread.LastMessage = message.Content.Message;
                }
            }
            return found;
        }

        /// <summary>
        /// Scans in order and inserts before the first message with a greater numeric sequence id,
        /// so equal ids go after existing ones. For example, with ids 3, 5, 9 a new 6 lands at
        /// index 2. A sequence id that is not an integer makes int.Parse throw.
        /// </summary>
        private static void InsertInSequenceOrder(ChatThread chatThread, ChatMessage newMessage)
        {
            int i = 0;
            foreach (ChatMessage message in chatThread.Messages)
            {
                if (int.Parse(message.SequenceId) > int.Parse(newMessage.SequenceId))
                {
                    break;
                }
                i++;
            }

            chatThread.Messages.Insert(i, newMessage);
        }

        /// <summary>
        /// Requires Idle state, a chat client and a non-blank user id. If any fails, it raises
        /// InvalidState and returns false.
        /// </summary>
        private bool CommonStateCheckPassed()
        {
            if (Helpers.Try(() =>
                {
                    Guard.IsTrue(State == ChatServiceState.Idle, "State == ChatServiceState.Idle");
                    Guard.IsNotNull(_chatClient, nameof(_chatClient));
                    Guard.IsNotNullOrWhiteSpace(AcsUserId, nameof(AcsUserId));
                }))
            {
                return true;
            }

            NotificationHelper.RaiseError(ChatNotificationCode.InvalidState);
            return false;
        }

        /// <summary>
        /// Finds a thread whose participants match the given users plus self, or creates one, and
        /// optionally opens it. Returns the thread id, or empty when the check fails, the list is
        /// empty or creation fails.
        /// </summary>
        public async Task<string> StartChatWithUsersAsync(string topic, List<string> acsUserIds, bool activateChat = true)
        {
            if (!CommonStateCheckPassed())
            {
                return string.Empty;
            }

            if (!Helpers.Try(() =>
                {
                    Guard.IsNotEmpty(acsUserIds, nameof(acsUserIds));
                }))
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
                return string.Empty;
            }

            // add self to list if needed
            if (!string.IsNullOrWhiteSpace(this.AcsUserId) && !acsUserIds.Contains(this.AcsUserId))
            {
                // Inserts self at the front of the caller's own list, so the caller sees this
                // change.
                acsUserIds.Insert(0, this.AcsUserId);
            }

            // Reuses the first thread that ParticipantsMatch accepts for the id list instead of
            // creating a duplicate.
            ChatThread? chatThread = this.ChatThreads.Find(ct => ct.ParticipantsMatch(acsUserIds, false));
            if (chatThread == null)
            {
                // CreateChatParticipantList drops ids with no matching contact, so the request may
                // list fewer users than were passed.
                chatThread = await CreateChatThreadAsync(!string.IsNullOrWhiteSpace(topic) ? topic : NoTopic, this.CreateChatParticipantList(acsUserIds));
            }
            
            if (activateChat)
            {
                // If creation failed, chatThread is null here and SetCurrentChatThreadAsync clears
                // the currently open chat.
                await SetCurrentChatThreadAsync(chatThread);
            }

            return chatThread == null ? string.Empty : chatThread.ChatThreadId;
        }

        /// <summary>
        /// Opens a known thread by id. An unknown id reaches SetCurrentChatThreadAsync with null,
        /// which clears the open chat, so the method returns empty.
        /// </summary>
        public async Task<string> StartChatWithThreadIdAsync(string threadId)
        {
            if (!CommonStateCheckPassed())
            {
                return string.Empty;
            }

            if (!Helpers.Try(() =>
                {
                    Guard.IsNotNullOrWhiteSpace(threadId, nameof(threadId));
                }))
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(threadId))
            {
                ChatThread? chatThread = ChatThreads.Find(ct => ct.ChatThreadId == threadId);
                await SetCurrentChatThreadAsync(chatThread);
            }

            return ChatThreadId ?? string.Empty;
        }

        /// <summary>
        /// Builds the full participant set, the new ids plus the thread's existing ones. For a
        /// non-group thread it opens an existing thread with exactly that set instead of sending a
        /// request. Otherwise it PUTs only the new ids with the history share time and announces
        /// the change on the hub.
        /// </summary>
        public async Task<string> AddParticipantsToChatAsync(List<string> acsUserIds, string chatThreadId, DateTimeOffset shareHistoryTime)
        {
            if (!CommonStateCheckPassed())
            {
                return string.Empty;
            }

            if (!Helpers.Try(() =>
                {
                    Guard.IsNotNullOrWhiteSpace(chatThreadId, nameof(chatThreadId));
                    Guard.IsNotEmpty(acsUserIds, nameof(acsUserIds));
                }))
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
                return string.Empty;
            }

            List<string> allParticipantIds = new List<string>(acsUserIds);
            ChatThread? chatThread = ChatThreads.Find(x => x.ChatThreadId == chatThreadId);
            if (chatThread != null)
            {
                // For example, a thread with A and B plus a request for C gives C, A, B; existing
                // members already in the request are not repeated.
                var participants  = chatThread?.Participants.Where(p => !allParticipantIds.Any(ap => ap == p.User.RawId)).Select(s => s.User.RawId);
                if (participants != null)
                {
                    allParticipantIds.AddRange(participants);
                }
            }
            else
            {
                return string.Empty;
            }

            // Threads with a GroupId, such as meeting chats, skip the reuse lookup and always get
            // the add request.
            if (string.IsNullOrEmpty(chatThread?.GroupId))
            {
                ChatThread? chatThreadModel =
                    this.ChatThreads.Find(ct => ct.ParticipantsMatch(allParticipantIds, false));
                if (chatThreadModel != null)
                {
                    await SetCurrentChatThreadAsync(chatThreadModel);
                    return chatThreadModel.ChatThreadId;
                }
            }

            AddParticipantsRequest addParticipantsRequest = new AddParticipantsRequest()
            {
                ChatThreadId = chatThreadId,
                Participants = this.CreateChatParticipantList(acsUserIds),
                ShareHistoryTime = shareHistoryTime

            };

            var httpRequest = new HttpRequestMessage(HttpMethod.Put, addParticipantsToChatEndpoint)
            {
                Content = new StringContent(
                    JsonSerializer.Serialize(addParticipantsRequest),
                    Encoding.UTF8, "application/json")
            };
            httpRequest.Content.Headers.ContentType = new("application/json");

            try
            {
                HttpResponseMessage httpResponse = await _client.SendAsync(httpRequest, _cancellationToken);
                if (CancellationRequested)
                {
                    return string.Empty;
                }

                httpResponse.EnsureSuccessStatusCode();
                // The response is matched to a local thread by its returned id. Topic and
                // participants are copied, and ParticipantJoined lets other clients refresh.
                // Failures are logged at information level and return empty.
                ChatHistory? chatHistory = await httpResponse.Content.ReadFromJsonAsync<ChatHistory>(_cancellationToken);
                chatThread = ChatThreads.Find(ct => ct.ChatThreadId == chatHistory?.ChatThreadId);
                if (chatHistory != null && chatThread != null)
                {
                    chatThread.Topic = chatHistory.Topic;
                    chatThread.Participants = new List<ChatParticipant>(chatHistory.GetChatParticipantList());
                    if (_hubProxy?.HubConnection != null)
                    {
                        await _hubProxy.HubConnection.SendAsync(ChatHub.ParticipantJoined,
                            chatThread.ChatThreadId, _cancellationToken);
                    }

                    return chatThread.ChatThreadId;
                }
            }
            catch (Exception exception)
            {
                _logger.LogInformation("AddParticipantsToChat: {ExceptionMessage}", exception.Message);
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// PUTs the thread's unread count, for example 0 after the user has seen it. The server's
        /// returned summary then refreshes the local thread and total, and ChatThreadUpdated is
        /// broadcast. Failures are only logged.
        /// </summary>
        private async Task UpdateNewMessageCountAsync(string chatThreadId, int newMessasgeCount)
        {
            UpdateNewMessageCountRequest addDataReq = new UpdateNewMessageCountRequest()
            {
                ChatThreadId = chatThreadId,
                NewMessageCount = newMessasgeCount
            };

            var httpRequest = new HttpRequestMessage(HttpMethod.Put, updateNewMessageCountEndpoint)
            {
                Content = new StringContent(
                    JsonSerializer.Serialize(addDataReq),
                    Encoding.UTF8, "application/json")
            };
            httpRequest.Content.Headers.ContentType = new("application/json");

            try
            {
                HttpResponseMessage httpResponse = await _client.SendAsync(httpRequest, _cancellationToken);
                if (CancellationRequested)
                {
                    return;
                }

                httpResponse.EnsureSuccessStatusCode();
                var chatHistory = await httpResponse.Content.ReadFromJsonAsync<ChatHistory>();
                var chatThread = ChatThreads.Find(ct => ct.ChatThreadId == chatHistory?.ChatThreadId);
                if (chatHistory != null && chatThread != null)
                {
                    chatThread.LastMessage = chatHistory.LastMessage;
                    chatThread.LastActivityUtc = chatHistory.LastActivityUtc;
                    chatThread.NewMessageCount = chatHistory.NewMessageCount;

                    UpdateTotalNewMessageCount();

                    if (_hubProxy?.HubConnection != null)
                    {
                        await _hubProxy.HubConnection.SendAsync(ChatHub.ChatThreadUpdated,
                            chatThread.ChatThreadId, _cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateNewMessageCountAsync {ExceptionMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Returns empty when no call is active. A call without a MeetingId goes through
        /// StartChatWithUsersAsync with the remote participants, without opening the thread and
        /// ignoring topic. A meeting call uses the thread whose GroupId equals the MeetingId,
        /// creating it when missing.
        /// </summary>
        public async Task<string> GetCurrentCallChatThreadIdAsync(string topic)
        {
            ChatThread? chatThread = null;
            if (_callService.IsCallActive)
            {
                if (string.IsNullOrWhiteSpace(_callService.ActiveCallInfo.MeetingId))
                {
                    List<string> acsUserIds = _callService.RemoteParticipantInfos.Select(u => u.UserId).ToList();
                    return await StartChatWithUsersAsync(string.Empty, acsUserIds, false);
                }

                chatThread = ChatThreads.Find(ct => ct.GroupId == _callService.ActiveCallInfo.MeetingId);
                if (chatThread == null)
                {
                    // An empty participant list is passed because CreateChatThreadAsync adds the
                    // current user itself.
                    chatThread = await CreateChatThreadAsync(!string.IsNullOrWhiteSpace(topic) ? topic : NoTopic, new List<Participant>(), groupId: _callService.ActiveCallInfo.MeetingId);
                }
            }

            return chatThread?.ChatThreadId ?? string.Empty;
        }

        /// <summary>
        /// Same lookup as GetCurrentCallChatThreadIdAsync, but it requires CommonStateCheckPassed
        /// first and opens the thread when activateChat is true. The non-meeting path always
        /// activates.
        /// </summary>
        public async Task<string> StartCallChatAsync(string topic, bool activateChat)
        {
            if (!CommonStateCheckPassed())
            {
                return string.Empty;
            }
            ChatThread? chatThread = null;
            if (_callService.IsCallActive)
            {
                if (string.IsNullOrWhiteSpace(_callService.ActiveCallInfo.MeetingId))
                {
                    List<string> acsUserIds = _callService.RemoteParticipantInfos.Select(u => u.UserId).ToList();
                    return await StartChatWithUsersAsync(string.Empty, acsUserIds, true);
                }

                chatThread = ChatThreads.Find(ct => ct.GroupId == _callService.ActiveCallInfo.MeetingId);
                if (chatThread == null)
                {
                    chatThread = await CreateChatThreadAsync(!string.IsNullOrWhiteSpace(topic) ? topic : NoTopic, new List<Participant>(), groupId: _callService.ActiveCallInfo.MeetingId);
                }

                if (chatThread != null && activateChat)
                {
                    await SetCurrentChatThreadAsync(chatThread);
                }
            }

            return chatThread?.ChatThreadId ?? string.Empty;
        }

        /// <summary>
        /// Stores a draft on a known thread. A null draft is rejected and an empty string clears
        /// it; unknown threads return false.
        /// </summary>
        public bool SaveDraftChatMessage(string chatThreadId, string draftMessage)
        {
            ChatThread? chatThread = ChatThreads.Find(ct => ct.ChatThreadId == chatThreadId);
            if (chatThread != null && draftMessage != null)
            {
                chatThread.DraftMessage = draftMessage;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the stored draft, or empty for an unknown thread.
        /// </summary>
        public string GetDraftChatMessage(string chatThreadId)
        {
            ChatThread? chatThread = ChatThreads.Find(ct => ct.ChatThreadId == chatThreadId);
            if (chatThread != null)
            {
                return chatThread.DraftMessage;
            }

            return string.Empty;
        }

        /// <summary>
        /// Remembers the open thread before SetCurrentChatThreadAsync(null) empties ChatThreadId.
        /// </summary>
        public async Task InactivateCurrentChatAsync()
        {
            if (!string.IsNullOrEmpty(ChatThreadId))
            {
                MostRecentChatThreadId = ChatThreadId;
            }

            await SetCurrentChatThreadAsync(null);
        }

        /// <summary>
        /// DELETEs the thread with its id as a JSON string body and forwards the returned id list
        /// on the hub's DeleteChat. The local list is not changed here;
        /// HandleDeleteMessageByThreadAsync removes the thread when a DeleteChat event arrives.
        /// State is DeletingChat during the request and Idle afterwards on every path.
        /// </summary>
        public async Task DeleteChatWithThreadIdAsync(string threadId)
        {
            if (!CommonStateCheckPassed())
            {
                return;
            }

            if (!Helpers.Try(() =>
                {
                    Guard.IsNotNullOrWhiteSpace(threadId, nameof(threadId));
                }))
            {
                NotificationHelper.RaiseError(ChatNotificationCode.InvalidParameters);
                return;
            }

            if (!string.IsNullOrEmpty(threadId))
            {
                State = ChatServiceState.DeletingChat;
                var httpRequest = new HttpRequestMessage(HttpMethod.Delete, chatThreadEndpoint)
                {
                    Content = new StringContent(
                                        JsonSerializer.Serialize(threadId),
                                        Encoding.UTF8, "application/json")
                };
                httpRequest.Content.Headers.ContentType = new("application/json");

                try
                {
                    HttpResponseMessage httpResponse = await _client.SendAsync(httpRequest, _cancellationToken);
                    if (CancellationRequested)
                    {
                        State = ChatServiceState.Idle;
                        return;
                    }

                    httpResponse.EnsureSuccessStatusCode();
                    List<string>? ids = await httpResponse.Content.ReadFromJsonAsync<List<string>>();
                    if (_hubProxy?.HubConnection != null)
                    {
                        await _hubProxy.HubConnection.SendAsync(ChatHub.DeleteChat, threadId, ids, _cancellationToken);
                    }
                }
                catch (Exception exception)
                {
                    _logger.LogError("ChatService::DeleteChatWithThreadIdAsync: {ExceptionMessage}", exception.Message);
                    NotificationHelper.RaiseError(ChatNotificationCode.ErrorDeletingThread);
                }

                State = ChatServiceState.Idle;
            }
        }

        /// <summary>
        /// Removes the thread only when it is known and a chat client exists, and closes it if it
        /// was open. State ends Idle whatever it was before.
        /// </summary>
        private async Task HandleDeleteMessageByThreadAsync(string chatThreadId)
        {
            State = ChatServiceState.DeletingChat;

            ChatThread? threadContext = ChatThreads.Find(ct => ct.ChatThreadId == chatThreadId);
            if (threadContext != null)
            {
                if (_chatClient != null)
                {
                    ChatThreads.Remove(threadContext);
                    OnPropertyChanged(nameof(ChatThreads));
                    if (ChatThreadId == chatThreadId)
                    {
                        await SetCurrentChatThreadAsync(null);
                    }
                }
            }

            State = ChatServiceState.Idle;
        }

        /// <summary>
        /// For a thread, it publishes its id, topic, messages and participants, loads its first
        /// page if needed, fetches its newest messages and resets its unread count to 0. For null,
        /// it resets all current-thread properties to empty values with fresh lists.
        /// </summary>
        private async Task SetCurrentChatThreadAsync(ChatThread? chatThread)
        {
            if (chatThread != null)
            {
                ChatThreadId = chatThread.ChatThreadId;
                MostRecentChatThreadId = chatThread.ChatThreadId;
                ChatThreadTopic = chatThread.Topic;
                ChatMessages = chatThread.Messages;
                ParticipantList = chatThread.Participants;

                // ChatThreadId is already the new thread's id here, so both loads target the
                // thread just opened.
                await GetChatMessagesForChatIfNotLoadingAsync(ChatThreadId);
                await GetLatestChatMessagesForChatAsync(ChatThreadId);
                await UpdateNewMessageCountAsync(chatThread.ChatThreadId, 0);
            }
            else
            {
                ChatThreadId = string.Empty;
                ChatThreadTopic = string.Empty;
                ChatMessages = new List<ChatMessage>();
                ParticipantList = new List<ChatParticipant>();
            }
            OnPropertyChanged(nameof(ChatThreads));
        }
        /// <summary>
        /// Adds one ChatThread per history entry to ChatThreads without clearing it first. Returns
        /// false on a null body, cancellation or any exception, which is logged.
        /// </summary>
        private async Task<bool> GetChatHistoryListAsync()
        {
            try
            {
                HttpResponseMessage response =
                    await _client.GetAsync($"{_client.BaseAddress}{getChatHistoryListEndpoint}", _cancellationToken);
                if (CancellationRequested)
                {
                    return false;
                }

                response.EnsureSuccessStatusCode();
                List<ChatHistory>? chatHistoryList = await response.Content.ReadFromJsonAsync<List<ChatHistory>>();
                if (chatHistoryList != null)
                {
                    foreach (ChatHistory chatHistory in chatHistoryList)
                    {
                        ChatThreads.Add(new ChatThread(chatHistory));
                    }

                    OnPropertyChanged(nameof(ChatThreads));
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                _logger.LogError("GetChatHistoryList: {ExceptionMessage}", exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Fetches one thread's summary by id; returns null on cancellation, a non-success status
        /// or any exception.
        /// </summary>
        private async Task<ChatHistory?> GetChatHistoryAsync(string chatThreadId)
        {
            try
            {
                HttpResponseMessage response = await _client.GetAsync(
                    $"{_client.BaseAddress}{getChatHistoryEndpoint}?chatThreadId={chatThreadId}",
                    _cancellationToken);
                if (CancellationRequested)
                {
                    return null;
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<ChatHistory?>();
            }
            catch (Exception exception)
            {
                _logger.LogError("GetChatHistory: {ExceptionMessage}", exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Caches the per-thread SDK client on the ChatThread. Returns null for an empty id, an
        /// unknown thread or when no chat client exists.
        /// </summary>
        private ChatThreadClient? GetOrCreateChatThreadClient(string chatThreadId)
        {
            if (string.IsNullOrEmpty(chatThreadId))
            {
                return null;
            }

            ChatThread? ctx = ChatThreads.Find(x => x.ChatThreadId == chatThreadId);
            if (ctx == null)
            {
                return null;
            }

            if (ctx.ThreadClient != null)
            {
                return ctx.ThreadClient;
            }

            ctx.ThreadClient = _chatClient?.GetChatThreadClient(chatThreadId);
            return ctx.ThreadClient;
        }

        /// <summary>
        /// Maps each id to a contact and uses the contact's name and AcsId. Ids with no contact are
        /// dropped, and a null list gives an empty one.
        /// </summary>
        private List<Participant> CreateChatParticipantList(List<string> acsUserIds)
        {
            List<Participant> chatParticipants = new List<Participant>();
            if (acsUserIds != null)
            {
                foreach (string userId in acsUserIds)
                {
                    var contact = _contactsServiceSingleton.Instance.FindContactById(userId);
                    if (contact != null)
                    {
                        chatParticipants.Add(new Participant()
                        {
                            DisplayName = contact.Name,
                            Id = contact.AcsId
                        });
                    }
                }
            }

            return chatParticipants;
        }
        /// <summary>
        /// Restores the last open thread id from the state manager, then goes Idle and registers
        /// the message handlers. Setting ChatThreadId also runs OnChatThreadIdChanged, which writes
        /// the value back.
        /// </summary>
        private async Task InitializeAsync()
        {
            string stateMemberChatThreadId =
                await _stateManagerService.GetItemAsync(nameof(ChatThreadId), string.Empty, StateManagerContext);
            ChatThreadId = stateMemberChatThreadId;
            State = ChatServiceState.Idle;

            RegisterEvents();
        }

        partial void OnChatThreadIdChanged(string value)
        {
            // Fire-and-forget: the write is not awaited and its result or failure is not observed.
            _ = _stateManagerService.SetItemAsync(nameof(ChatThreadId), value, StateManagerContext);
        }

        /// <summary>
        /// Selects threads active in the last seven days, newest first, and loads the first page of
        /// each concurrently. Each thread leaves _preloadChatThreads when its load ends. For
        /// example, threads last active 2 and 10 days ago give a preload of only the first.
        /// </summary>
        private async Task PreloadChatMessagesAsync()
        {
            DateTime start = DateTime.Now;
            // preload chat messages
            DateTimeOffset daysAgoCutoff = DateTimeOffset.UtcNow.AddDays(-7);
            _preloadChatThreads = ChatThreads
                .Where(ct => ct.LastActivityUtc > daysAgoCutoff)
                .OrderBy(c=> c.LastActivityUtc)
                .Reverse()
                .ToList();

            List<Task> tasks = new List<Task>();
            // The loop runs over a copy because continuations remove entries from
            // _preloadChatThreads while the loop may still be running.
            List<ChatThread> loopPreloadChatThreads = new List<ChatThread>();
            _preloadChatThreads.ForEach(ct => loopPreloadChatThreads.Add(ct));
            foreach (var ct in loopPreloadChatThreads)
            {
                // Calls the private loader directly, bypassing the preload skip check.
                // ContinueWith runs after the load ends whether or not it faulted.
                var t = GetChatMessagesForChatAsync(ct.ChatThreadId).ContinueWith(task =>
                {
                    _preloadChatThreads?.Remove(ct);
                });

                tasks.Add(t);
            }

            // wait for all to finish
            await Task.WhenAll(tasks);

            // Clearing the field lets the on-demand loaders treat every thread as loadable again.
            _preloadChatThreads = null;
            _logger.LogInformation("Chat Preload - completed in {LoadTime}ms", (DateTime.Now-start).TotalMilliseconds);
        }
    }
}
