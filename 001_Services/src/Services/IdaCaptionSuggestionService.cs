/*
 * Tracks whether caption suggestions are available and produces them on request. Token and
 * app-configuration messages both run the same check, which sets or clears the stored user
 * identity; IsEnabled follows from that identity. GetSuggestionAsync cuts the history off at the
 * request and posts a busy placeholder suggestion. It then asks the provider and fills in the
 * reply, or leaves it null. Turning the service off cancels and replaces the shared cancellation
 * token, so pending provider calls are told to stop. Dispose unregisters both message handlers.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Ida;

namespace Selrodex.UnifiedClient.Services
{
	public partial class IdaCaptionSuggestionService : ServiceBase<ChatNotificationCode>, IIdaCaptionSuggestionService
	{
		private readonly IIdaSuggestionProvider _idaProvider;
		private readonly IAuthService _authService;
		private readonly IAppConfigurationService _appConfigurationService;
		private readonly ILogger<IdaCaptionSuggestionService> _logger;

		/// <summary>
		/// Both the user id and the user name must be non-empty for the service to be enabled. They
		/// come from the last available token and are also stamped on each generated reply.
		/// </summary>
		private string _userId = string.Empty;
		private string _userName = string.Empty;

		[ObservableProperty]
		private bool _isEnabled;

		[ObservableProperty]
		private IdaSuggestedResponseList _suggestedResponses = new IdaSuggestedResponseList();


		/// <summary>
		/// This source is replaced each time the service turns off. Calls started later get a fresh
		/// token that has not been cancelled.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		private CancellationToken _cancellationToken;

		private bool _disposedValue;

		/// <summary>
		/// The latest token message is kept so that a configuration message arriving afterwards can
		/// still act on it. Because of this, the two messages may arrive in either order.
		/// </summary>
		private AcsTokenMessage _acsTokenMessage;
		private bool _appConfigServiceConfigured;

		public IdaCaptionSuggestionService(
			IBaseServices baseServices,
			IIdaSuggestionProvider idaProvider,
			IAuthService authService,
			IAppConfigurationService appConfigurationService,
			ILogger<IdaCaptionSuggestionService> logger)
			: base(baseServices)
		{
			_idaProvider = idaProvider;
			_authService = authService;
			_appConfigurationService = appConfigurationService;
			_logger = logger;

			_cancellationTokenSource = new CancellationTokenSource();
			_cancellationToken = _cancellationTokenSource.Token;

			Initialization = InitializeAsync();
		}

		private async void HandleAcsTokenMessageAsync(object o, AcsTokenMessage acsTokenMessage)
		{
			_acsTokenMessage = acsTokenMessage;
			await ProcessMessageEventAsync();
		}

		private async void HandleAppConfigMessageAsync(object o, AppConfigurationMessage appConfigMessage)
		{
			_appConfigServiceConfigured = appConfigMessage.Type == AppConfigurationMessageType.Configured;
			await ProcessMessageEventAsync();
		}

		private bool AdvancedCitationEnabled { get;  set; }

		private async Task ProcessMessageEventAsync()
		{
			// A null user counts as a guest and skips the update. The awaited license lookup runs
			// last, so it happens only when the cheaper checks pass.
			if (_appConfigServiceConfigured && _acsTokenMessage != null && !(_authService.User?.IsGuest ?? true)
				&& await _appConfigurationService.HasLicenseAsync("Ida", "Ida"))
			{
				AdvancedCitationEnabled = await _appConfigurationService.IsEnabledAsync("IdaAdvancedCitation");

				// Any other token message type leaves the stored identity as it is.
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

			// For example, a TokenAvailable message with id and name set switches false to true
			// and logs "enabled". A later TokenRevoked message under the same conditions clears
			// both values and switches back, which cancels pending work.
			bool wasEnabled = IsEnabled;
			IsEnabled = !_userId.IsNullOrEmpty() && !_userName.IsNullOrEmpty();
			if (IsEnabled != wasEnabled)
			{
				if (!IsEnabled)
				{
					_cancellationTokenSource.Cancel();
					_cancellationTokenSource = new CancellationTokenSource();
					_cancellationToken = _cancellationTokenSource.Token;
					_logger.LogInformation("IdaCaptionSuggestionService disabled");
				}
				else
				{
					_logger.LogInformation("IdaCaptionSuggestionService enabled");
				}
			}

			// Suggestions are cleared on every message, even when the enabled state does not
			// change.
			SuggestedResponses.Clear();
			return;
		}

		private Task InitializeAsync()
		{
			RegisterEvents();

			// If the source is already cancelled, it is disposed and swapped for a fresh one.
			if(CancellationRequested)
			{
				_cancellationTokenSource.Dispose();
				_cancellationTokenSource = new CancellationTokenSource();
				_cancellationToken = _cancellationTokenSource.Token;
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Nothing beyond clearing happens unless the request is in the history. For example,
		/// messages at t1, t2 (the request) and t3 are sorted and cut to t1 and t2. Any entry
		/// sorted after the request is dropped, even one with the same timestamp.
		/// </summary>
		public async Task GetSuggestionAsync(IdaMessage request, IEnumerable<IdaMessage> history)
		{
			// Clear any suggestions
			SuggestedResponses.Clear();
			OnPropertyChanged(nameof(SuggestedResponses));

			// Ensure that the request is actually a part of the history provided.
			if (history.Contains(request))
			{
				// This ensures the request is the last message in the history and does not include any future messages.
				history = history
					.OrderBy(x => x.Timestamp)
					.TakeWhile(x => x != request)
					.Append(request);

				// Generate a new suggestion, and set it to busy by default
				IdaSuggestedResponse suggestion = new()
				{
					Request = request,
					IsBusy = true
				};

				SuggestedResponses.Clear();
				SuggestedResponses.Add(suggestion);
				OnPropertyChanged(nameof(SuggestedResponses));

				if (IsEnabled)
				{
					//Create ChatHistory from an existing context.
					IList<IdaChatMessageDto> chatHistory = history.Select(x => new IdaChatMessageDto()
					{
						UserId = x.Id,
						UserName = x.SenderDisplayName,
						Content = x.Content,
						Timestamp = x.Timestamp
					}).ToList();

					// The token passed here is cancelled if the service turns off while the call
					// is pending.
					IdaAskResult result = await _idaProvider.GetSuggestionAsync(_userName, chatHistory, new IdaRequestSettings()
					{
						UseAdvancedCitation = AdvancedCitationEnabled,
					}, _cancellationToken);

					if (result != null)
					{
						// Generate a response object and set the suggestion
						string rawChatContext = result.Variables.FirstOrDefault(var => var.Key == "RawChatContext").Value ?? string.Empty;
						string chatContext = result.Variables.FirstOrDefault(var => var.Key == "ChatContext").Value ?? string.Empty;
						string references = result.Variables.FirstOrDefault(var => var.Key == "references").Value ?? "[]";

						suggestion.Response = new IdaChatMessage(
							string.Empty,
							_userId,
							_userName,
							result.Value ?? string.Empty,
							chatContext,
							rawChatContext, 
							DateTime.UtcNow,
							references);
					}
					else
					{
						_logger.LogWarning($"{nameof(GetSuggestionAsync)}: unable to get suggestion");
						suggestion.Response = null;
					}
				}
				else
				{
					_logger.LogWarning($"{nameof(GetSuggestionAsync)}: service is disabled");
					suggestion.Response = null;
				}

				// This runs on every path once the request was found in the history, so the
				// placeholder never stays busy.
				suggestion.IsBusy = false;
				OnPropertyChanged(nameof(SuggestedResponses));
			}
		}

		/// <summary>
		/// Clear the current suggestion(s).
		/// </summary>
		public void ClearSuggestions()
		{
			// Clear any suggestions
			SuggestedResponses = new IdaSuggestedResponseList();
			// A new list replaces the old one rather than clearing it in place, so anyone holding
			// the old instance keeps its contents.
			OnPropertyChanged(nameof(SuggestedResponses));
		}

		private void RegisterEvents()
		{
			MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessageAsync);			
			MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessageAsync);
		}

		private bool CancellationRequested => _cancellationTokenSource.IsCancellationRequested;

		/// <summary>
		/// The flag makes disposal run at most once. Handlers are unregistered only on an explicit
		/// Dispose. The token source is disposed on both the Dispose path and the finalizer path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					MessengerService.Unregister<AcsTokenMessage>(this);
					MessengerService.Unregister<AppConfigurationMessage>(this);
				}

				_cancellationTokenSource.Dispose();

				_disposedValue = true;
			}
		}

		~IdaCaptionSuggestionService()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
