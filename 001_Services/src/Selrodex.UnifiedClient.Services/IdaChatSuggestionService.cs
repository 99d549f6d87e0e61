/*
 * Produces suggested replies to the latest chat message sent by someone other than the current
 * chat user, by sending the chat history to a suggestion provider and keeping each request with
 * its response in an observable list. Two messenger messages, an ACS token message and an
 * app-configuration message, feed one shared evaluation that checks the licence and sets the user
 * id and name. The service counts as enabled only while both of those are non-empty. Message
 * changes trigger a request only while the service is enabled and started, and a thread change
 * clears the list.
 */
using System;
using System.Linq;
using System.Threading; using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Newtonsoft.Json;

using Microsoft.IdentityModel.Tokens;

using Azure.Communication.Chat;

using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;

using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Ida;

namespace Selrodex.UnifiedClient.Services
{
    public partial class IdaChatSuggestionService : ServiceBase<ChatNotificationCode>, IIdaChatSuggestionService
    {
        private readonly IIdaSuggestionProvider _idaProvider;
        private readonly IAuthService _authService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IChatService _chatService;
        private readonly ILogger _logger;

        /// <summary>
        /// IsEnabled is derived in ProcessMessageEventAsync and IsStarted is set by StartAsync and
        /// Stop; both must be true before HandleChatMessagesChangedAsync requests a suggestion.
        /// </summary>
        [ObservableProperty] private bool _isEnabled;
        [ObservableProperty] private bool _isStarted;

        /// <summary>
        /// Replaced with a fresh source whenever the service becomes disabled, so provider calls
        /// made afterwards get a token that is not already cancelled.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        CancellationToken _cancellationToken;
        bool _disposedValue;
        string _userId = string.Empty;
        string _userName = string.Empty;
        /// <summary>
        /// Kept so that an app-configuration message arriving after the token message can still
        /// complete the evaluation.
        /// </summary>
        AcsTokenMessage? _acsTokenMessage;

        bool _appConfigServiceConfigured;
        bool AdvancedCitationEnabled { get; set; }

        /// <summary>
        /// Holds one entry per request message id; GetSuggestionAsync skips any request whose id is
        /// already present.
        /// </summary>
        [ObservableProperty] private IdaSuggestedResponseList _suggestedResponses = new IdaSuggestedResponseList();

        public IdaChatSuggestionService(
            IBaseServices baseServices,
            IIdaSuggestionProvider idaProvider,
            IAuthService authService,
            IAppConfigurationService appConfigurationService,
            IChatService chatService,
            ILogger<IdaChatSuggestionService> logger)
            : base(baseServices)
        {
            _idaProvider = idaProvider;
            _authService = authService;
            _appConfigurationService = appConfigurationService;
            _logger = logger;
            _chatService = chatService;

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            // Registers the messenger handlers synchronously and yields an already completed task.
            Initialization = InitializeAsync();

            _chatService.RegisterPropertyChangedCallback(s => s.ChatMessages, async () => await HandleChatMessagesChangedAsync());
            _chatService.RegisterPropertyChangedCallback(s => s.ChatThreadId, HandleChatThreadIdChanged);
        }
        #region public methods

        public async Task StartAsync()
        {
            if (IsStarted)
                return;

            IsStarted = true;
            // Keeps the previous suggestion only if it still answers the latest request, so the
            // duplicate check in GetSuggestionAsync avoids asking for it again.
            ClearAllButLastValidSuggestion();
            await HandleChatMessagesChangedAsync();
        }

        public void Stop()
        {
            IsStarted = false;
        }

        #endregion

        #region private methods
        async void HandleAcsTokenMessageAsync(object o, AcsTokenMessage acsTokenMessage)
        {
            _acsTokenMessage = acsTokenMessage;

            await ProcessMessageEventAsync();
        }

        async void HandleAppConfigMessageAsync(object o, AppConfigurationMessage appConfigMessage)
        {
            // Any message type other than Configured clears the flag, which stops the licence
            // check from running but leaves the current user id and name in place.
            _appConfigServiceConfigured = appConfigMessage.Type == AppConfigurationMessageType.Configured;

            await ProcessMessageEventAsync();
        }

        private async Task ProcessMessageEventAsync()
        {
            // Until both inputs have arrived, and also when the licence check fails, the user id
            // and name keep their earlier values.
            if(_appConfigServiceConfigured && _acsTokenMessage is not null)
            {
                var idaLicensed = _authService.User is not null && !_authService.User.IsGuest;

                if (idaLicensed)
                    idaLicensed = await _appConfigurationService.HasLicenseAsync("Ida", "Ida");

                if (idaLicensed)
                {
                    var citationSettingEnabled = await _appConfigurationService.IsEnabledAsync("IdaAdvancedCitation");
                    AdvancedCitationEnabled = citationSettingEnabled;
                    // Token message types other than TokenAvailable and TokenRevoked leave the id
                    // and name unchanged.
                    if (_acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
                    {
                        _userId = _acsTokenMessage.AcsUserId;
                        _userName = _acsTokenMessage.AcsDisplayName;
                    }
                    else if (_acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked)
                    {
                        _userId = string.Empty;
                        _userName = string.Empty;
                    }
                }
            }

            // For example, TokenAvailable with a non-empty id and display name enables the
            // service, and TokenRevoked empties both and disables it.
            var isEnabled = !_userId.IsNullOrEmpty() && !_userName.IsNullOrEmpty();
            if (isEnabled != IsEnabled)
            {
                IsEnabled = isEnabled;

                if (!IsEnabled)
                {
                    // Cancels any provider call still running before swapping in a new source.
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource = new CancellationTokenSource();
                    _cancellationToken = _cancellationTokenSource.Token;
                    _logger.LogInformation("IdaChatSuggestionService disabled");
                }
                else
                {
                    _logger.LogInformation("IdaChatSuggestionService enabled");
                }
            }
            // Runs on every message, even when the enabled state did not change.
            ClearAllButLastValidSuggestion();
            await HandleChatMessagesChangedAsync();
        }

        private Task InitializeAsync()
        {
            RegisterEvents();

            if (CancellationRequested)
            {
                _cancellationTokenSource.Dispose();

                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationToken = _cancellationTokenSource.Token;
            }

            return Task.CompletedTask;
        }

        private async Task HandleChatMessagesChangedAsync()
        {
            if (IsEnabled && IsStarted)
                await GetSuggestionAsync();
        }

        private void HandleChatThreadIdChanged()
        {
            // Drops every suggestion, including one still waiting on the provider.
            SuggestedResponses = new IdaSuggestedResponseList();
        }

        private void RegisterEvents()
        {
            MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessageAsync);
            MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessageAsync);
        }

        private async Task GetSuggestionAsync()
        {
            var lastRequest = GetLastRequest();
            if (lastRequest is null)
                return;

            // TakeWhile stops at the first message with the request's id. With messages A and B
            // from others followed by C from the user, the request is B and the history is A, B.
            var messages = _chatService.ChatMessages.TakeWhile(x => x.Id != lastRequest.Id).Append(lastRequest);

            if (SuggestedResponses.Find(x => x.Request?.Id == lastRequest.Id) is not null)
                return;

            var chatHistory = messages.Select(x => new IdaChatMessageDto
            {
                UserId = x?.Sender?.ToString() ?? string.Empty,
                UserName = x?.SenderDisplayName ?? string.Empty,
                Content = x?.Content?.Message ?? string.Empty,
                Timestamp = x?.CreatedOn ?? DateTimeOffset.MinValue
            }).ToList();

            // The entry is added as busy before the provider call, so observers see a pending item
            // while it runs.
            var suggestion = new IdaSuggestedResponse
            {
                Request = new IdaMessage(lastRequest.Id, lastRequest.Sender?.ToString() ?? string.Empty, lastRequest.SenderDisplayName, lastRequest.Content.Message, lastRequest.CreatedOn),
                IsBusy = true
            };

            SuggestedResponses.Add(suggestion);
            OnPropertyChanged(nameof(SuggestedResponses));

            // Uses the token current at call time; a later disable cancels this call.
            var response = await _idaProvider.GetSuggestionAsync(_userName, chatHistory, new IdaRequestSettings{UseAdvancedCitation = AdvancedCitationEnabled}, _cancellationToken);

            if (response is not null)
            {
                // A missing key yields an empty string, or an empty JSON array for the references.
                var context = response.Variables.FirstOrDefault(var => var.Key == "RawChatContext").Value ?? string.Empty;
                var chatContext = response.Variables.FirstOrDefault(var => var.Key == "ChatContext").Value ?? string.Empty;
                var references = response.Variables.FirstOrDefault(var => var.Key == "references").Value ?? "[]";

                // The reply gets an empty id and is attributed to the current user, timestamped in
                // UTC.
                suggestion.Response = new IdaChatMessage(string.Empty, _userId, _userName, response.Value ?? string.Empty, chatContext, context, DateTime.UtcNow, references);
            }
            else
            {
                _logger.LogWarning("GetSuggestionAsync: unable to get suggestion");
                suggestion.Response = null;
            }

            suggestion.IsBusy = false;

            OnPropertyChanged(nameof(SuggestedResponses));
        }

        private ChatMessage? GetLastRequest()
        {
            // A message whose sender is null compares unequal to a non-empty user id, so it counts
            // as a request.
            return _chatService.ChatMessages.LastOrDefault(x => x.Sender?.ToString() != _userId);
        }

        private void ClearAllButLastValidSuggestion()
        {
            var lastSuggestion = SuggestedResponses.LastOrDefault();

            // For example, if the last entry answers message B and the latest request is still B,
            // the list becomes just that entry; otherwise it is emptied.
            SuggestedResponses =
                lastSuggestion is null || lastSuggestion.Request is null || lastSuggestion.Request.Id != GetLastRequest()?.Id
                    ? new IdaSuggestedResponseList()
                    : new IdaSuggestedResponseList { lastSuggestion };
        }

        private bool CancellationRequested => _cancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// Only the cancellation token source is released, whether or not disposing is true, and
        /// the flag keeps a second call from disposing it again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _cancellationTokenSource.Dispose();

                _disposedValue = true;
            }
        }

        ~IdaChatSuggestionService()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // The finalizer has nothing left to do after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
