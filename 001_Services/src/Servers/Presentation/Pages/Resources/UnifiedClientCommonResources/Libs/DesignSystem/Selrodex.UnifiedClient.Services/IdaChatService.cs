/*
 * Keeps one assistant chat thread in sync for the signed-in user and exchanges messages with it.
 * Two messenger messages drive startup: an ACS token message and an app configuration message.
 * Once configuration is reported as configured and a token has arrived, StartupAsync checks the
 * license, loads or creates the thread with its history and stored feedback votes, and starts a
 * background poll. A revoked token clears the user and cancels that poll by swapping the
 * cancellation source. Each send appends the user's message at once, then appends the reply, and
 * raises change notifications on IdaChatThread so bound views refresh.
 */
#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net;

namespace Selrodex.UnifiedClient.Services
{
    public partial class IdaChatService : ServiceBase<ChatNotificationCode>, IIdaChatService
    {
        const string IdaDisplayName = "Ida";
        /// <summary>
        /// Sender id given to assistant messages in the local list. IdaChatTopic is both the topic
        /// used when creating a thread and the sender name shown for assistant messages.
        /// </summary>
        const string IdaId = "IdaId";
        const string IdaChatTopic = "Ida";

        /// <summary>
        /// A stored message counts as the assistant's only when both its UserId and UserName equal
        /// this value.
        /// </summary>
        const string IdaUserId = "bot";

        readonly IIdaChatProvider _idaChatProvider;
        readonly IIdaFeedbackService _idaFeedbackService;
        readonly IAppConfigurationService _appConfigurationService;
        readonly ILogger<IdaChatService> _logger;

        /// <summary>
        /// An empty value means no user is signed in. StartupAsync treats that as not yet started,
        /// and the poll loop stops on it.
        /// </summary>
        [ObservableProperty]
        private string _localUserId = string.Empty;

        private string _localUserName = string.Empty;

        [ObservableProperty]
        private IdaChatThread _idaChatThread;

        [ObservableProperty]
        private bool _isActive;

        [ObservableProperty]
        private IdaChatServiceState _state;

        int _chatMessageCount = 0;

        CancellationTokenSource _cancellationTokenSource;
        CancellationToken _cancellationToken;

        /// <summary>
        /// Each read returns the current count and then increments it, so messages get "0", "1",
        /// "2" and so on. The counter is never reset, so reloads and clears keep counting upward.
        /// </summary>
        string NextMessageSequenceNumber => $"{_chatMessageCount++}";

        public IdaChatService(IBaseServices baseServices,
            IIdaChatProvider idaChatProvider,
            IIdaFeedbackService idaFeedbackService,
            IAppConfigurationService appConfigurationService,
            ILogger<IdaChatService> logger) : base(baseServices)
        {
            _idaChatProvider = idaChatProvider;
            _idaFeedbackService = idaFeedbackService;
            _appConfigurationService = appConfigurationService;  
            _logger = logger;
            _idaChatThread = new IdaChatThread();

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            // InitializeAsync runs synchronously and returns an already completed task.
            Initialization = InitializeAsync();
        }

        AcsTokenMessage? _acsTokenMessage;
        bool _appConfigServiceConfigured = false;

        /// <summary>
        /// Both handlers only record the latest state and then retry StartupAsync, so the two
        /// messages may arrive in either order.
        /// </summary>
        public async void HandleAcsTokenMessage(object o, AcsTokenMessage acsTokenMessage)
        {
            _acsTokenMessage = acsTokenMessage;
            await StartupAsync();
        }
        public async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
        {
            _appConfigServiceConfigured = appConfigMessage.Type == AppConfigurationMessageType.Configured;
            await StartupAsync();
        }

        bool AdvancedCitationEnabled { get; set; }
        private async Task StartupAsync()
        {
            // Startup runs only when configuration is done and a token has arrived, and only if no
            // user is set yet or the token was revoked. A second TokenAvailable while a user is
            // active therefore does nothing.
            if (_appConfigServiceConfigured && _acsTokenMessage is not null &&
                (string.IsNullOrEmpty(LocalUserId) || _acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked))
            {
                if (await _appConfigurationService.HasLicenseAsync("Ida", IdaDisplayName))
                {
                    // Read on every startup and passed into each later send request.
                    AdvancedCitationEnabled = await _appConfigurationService.IsEnabledAsync("IdaAdvancedCitation");
                    
                    if (_acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
                    {
                        _logger.LogInformation("IdaChatService starting up");
                        LocalUserId = _acsTokenMessage.AcsUserId!;
                        _localUserName = _acsTokenMessage.AcsDisplayName!;
                        // If loading fails, the previous thread object stays in place, and polling
                        // still starts.
                        var idaChatThread = await GetExistingOrCreateNewChatAsync();
                        if (idaChatThread is not null)
                        {
                            IdaChatThread = idaChatThread;
                        }
                        // Fire-and-forget. The loop captures the token as it is now, so only
                        // cancelling this particular source stops it.
                        _ = Task.Run(() => PollChatThreadAsync(_cancellationToken));
                    }
                    else if (_acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked)
                    {
                        LocalUserId = string.Empty;
                        _localUserName = string.Empty;
                        // Cancelling stops the running poll. A fresh source is then created so a
                        // later TokenAvailable can start a new poll with an uncancelled token.
                        _cancellationTokenSource.Cancel();
                        _cancellationTokenSource = new CancellationTokenSource();
                        _cancellationToken = _cancellationTokenSource.Token;
                    }
                }
            }
        }

        bool CancellationRequested => _cancellationTokenSource.IsCancellationRequested;

        #region IDisposable
        private bool _disposedValue;

        /// <summary>
        /// The token source is released only on the explicit Dispose path. The finalizer path only
        /// sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                }

                _disposedValue = true;
            }
        }
        ~IdaChatService()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable

        public async Task<bool> ClearChatMessagesAsync()
        {
            // The new thread is created first. Only if that succeeds does the old thread id get
            // captured, the service switch to the new thread, and the provider clear the old
            // thread's messages. If creation fails, it returns false and the old thread is kept.
            var newThread = await GetExistingOrCreateNewChatAsync(forceCreate: true);            
            if (newThread is not null)
            {
                var idaChatThreadId = RemoveIdaPrefix(IdaChatThread.ChatThreadId);
                IdaChatThread = newThread;
                return await _idaChatProvider.ClearChatMessagesAsync(idaChatThreadId, _cancellationToken);
            }
            return false;
        }

        private async Task PollChatThreadAsync(CancellationToken cancellationToken)
        {
            // The license check and the user check are repeated on every pass, so losing either
            // one ends the loop after the current wait.
            while(!cancellationToken.IsCancellationRequested && !string.IsNullOrEmpty(LocalUserId) &&
                await _appConfigurationService.HasLicenseAsync("Ida", IdaDisplayName))
            {
                try
                {
                    var chatThread = (await _idaChatProvider.GetAllChatsAsync(cancellationToken)).FirstOrDefault();
                    // A missing or different first thread raises an error notification, but
                    // polling carries on.
                    if (chatThread is null || chatThread.Id != IdaChatThread.Id)
                    {
                        _logger.LogWarning("Chat thread not found or changed");
                        NotificationHelper.RaiseError(ChatNotificationCode.IdaChatThreadNotFound);
                    }
                    TimeSpan timeSpan = TimeSpan.FromMinutes(10);
                    // On cancellation this delay throws, and the catch block runs. Its own delay
                    // is then cancelled at once, ContinueWith swallows that, and the loop
                    // condition sees the cancellation and exits.
                    await Task.Delay((int)timeSpan.TotalMilliseconds, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Exception {message}", ex.Message);
                    await Task.Delay(TimeSpan.FromMinutes(10), cancellationToken).ContinueWith(_ => { }, TaskScheduler.Default);
                }
            }
        }
        private async Task<IdaChatThread?> GetExistingOrCreateNewChatAsync(bool forceCreate = false)
        {
            IList<IdaChatThread>? chatThreads = new List<IdaChatThread>();
            try
            {
                // forceCreate skips the fetch. The empty list makes FirstOrDefault return null, so
                // a new thread is created.
                chatThreads = forceCreate ? new List<IdaChatThread>() : await _idaChatProvider.GetAllChatsAsync(_cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception {message}", ex.Message);
                return null;
            }
            // Errors from thread creation are not caught here and reach the caller.
            var chatThread = chatThreads.FirstOrDefault() ?? await _idaChatProvider.CreateChatThreadAsync(IdaChatTopic, _cancellationToken);
            var thread = chatThread;
            if (thread is null)
            {
                return null;
            }

            IList<IdaChatMessageDto> chatMessages;
            try
            {
                chatMessages = await _idaChatProvider.GetChatMessages(thread.Id, _cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception {message}", ex.Message);
                return null;
            }
            // The provider's list is reversed before numbering, so sequence numbers follow the
            // reversed order.
            thread.Messages = chatMessages.Reverse().Select(x =>
            {
                // Any other message is attributed to the current local user, using the current id
                // and name rather than the stored ones.
                bool idaMessage = x.UserId is IdaUserId && x.UserName is IdaUserId;

                return new IdaChatMessage(NextMessageSequenceNumber,
                    idaMessage ? IdaId : LocalUserId,
                    idaMessage ? IdaChatTopic : _localUserName,
                    x.Content,
                    x.Context,
                    x.RawContext,
                    x.Timestamp,
                    x.References);
            }).ToList();
            // Empty string when the thread has no messages.
            thread.LastMessage = thread.Messages.LastOrDefault()?.Message ?? string.Empty;

            foreach (var reference in thread.Messages.SelectMany(x => x.References))
            {
                try
                {
                    // References without a feedback document id are skipped. A 404 from the
                    // feedback lookup means no feedback is stored and is ignored silently. Other
                    // errors are logged, and the loop moves on to the next reference.
                    if (!string.IsNullOrEmpty(reference.FeedbackDocumentId))
                    {
                        var feedback = await _idaFeedbackService.GetDocumentFeedbackAsync(reference.FeedbackId);
                        if (feedback?.Type == DocumentFeedback.FeedbackType.Vote)
                        {
                            // Only vote-type feedback is copied, with its numeric value cast to
                            // VoteValue.
                            reference.Vote = (DocumentFeedback.VoteValue)feedback.Value;
                        }
                    }
                }
                catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                }
                catch (Exception ex)
                {
                    _logger.LogError("Exception: {Message}", ex.Message);
                }
            }

            return thread;
        }
        public async Task<IdaChatMessage?> SendChatMessageAsync(string message)
        {
            // The finally block resets State to Idle on every exit, including exceptions other
            // than a 404 HttpRequestException, which still propagate to the caller.
            State = IdaChatServiceState.Sending;

            // We need to create an initial message so that it is immediately inserted into our message list.
            // We will parse server metadata and re-insert a new one later on.
            var localUsermessage = new IdaChatMessage(NextMessageSequenceNumber, LocalUserId, _localUserName, message, string.Empty, string.Empty, DateTime.UtcNow, string.Empty);
            // The list is changed in place without using the property setter, so the change
            // notification has to be raised by hand.
            IdaChatThread.Messages.Add(localUsermessage);
            IdaChatThread.LastMessage = localUsermessage.Message;
            IdaChatThread.LastActivityUtc = localUsermessage.CreatedOn;

            OnPropertyChanged(nameof(IdaChatThread));

            try
            {
                IdaAskResult? result;
                try
                {
                    // The thread id is sent without its "ida-" prefix.
                    result = await _idaChatProvider.SendChatMessageAsync(
                        message,
                        _localUserName,
                        RemoveIdaPrefix(IdaChatThread.ChatThreadId),
                        new IdaRequestSettings { UseAdvancedCitation = AdvancedCitationEnabled },
                        _cancellationToken);

                    if (result is not null)
                    {
                        // When a key is absent, the fallback applies: empty strings for the two
                        // contexts and "[]" for references.
                        var rawContext = result.Variables.FirstOrDefault(var => var.Key == "RawChatContext").Value ?? string.Empty;
                        var context = result.Variables.FirstOrDefault(var => var.Key == "ChatContext").Value ?? string.Empty;
                        var references = result.Variables.FirstOrDefault(var => var.Key == "references").Value ?? "[]";
                        // Now re-insert message after the response from ida (we want to calculate CreatedOn after receiving the response)
                        var idaMessage = new IdaChatMessage(NextMessageSequenceNumber, IdaId, IdaChatTopic, result.Value ?? string.Empty, context, rawContext, DateTime.UtcNow, references);
                        IdaChatThread.Messages.Add(idaMessage);
                        IdaChatThread.LastMessage = idaMessage.Message;
                        IdaChatThread.LastActivityUtc = idaMessage.CreatedOn;
                        OnPropertyChanged(nameof(IdaChatThread));

                        return idaMessage;
                    }
                    else
                    {
                        // The user's message stays in the list even though no reply arrives.
                        NotificationHelper.RaiseError(ChatNotificationCode.IdaChatResponseUnavailableError);
                        return null;
                    }
                }
                catch(HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 from the provider is reported as the thread no longer being found.
                    NotificationHelper.RaiseError(ChatNotificationCode.IdaChatThreadNotFound);
                    return null;
                }
            }
            finally
            {
                State = IdaChatServiceState.Idle;
            }
        }

        private Task InitializeAsync()
        {
            RegisterEvents();

            // The source is replaced only if it has already been cancelled, so the token handed
            // out afterwards is usable.
            if (CancellationRequested)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationToken = _cancellationTokenSource.Token;
            }

            return Task.CompletedTask;
        }
        private void RegisterEvents()
        {
            IMessengerExtensions.Register<AcsTokenMessage>(MessengerService, this, HandleAcsTokenMessage);
            IMessengerExtensions.Register<AppConfigurationMessage>(MessengerService, this, HandleAppConfigMessage);
        }
        /// <summary>
        /// Strips only a leading "ida-": "ida-42" becomes "42", and "42" is returned unchanged.
        /// </summary>
        static string RemoveIdaPrefix(string threadId)
        {
            const string prefix = "ida-";
            if (threadId.StartsWith(prefix))
            {
                return threadId[prefix.Length..];
            }
            return threadId;
        }
    }
}
