/*
 * Collects live closed captions from the call service into a bounded list of final captions and a
 * per-participant map of in-progress ones, and asks the suggestion service for responses to the
 * caption the user picks. Callbacks registered in the constructor start the caption subscription
 * once a language is known on a connected call, and stop or clear it as call and caption state
 * change. Captions arriving on the event are stored under _captionLock. They are published to the
 * bound collections in one batch after CaptionUpdateDelayMs, or at once when the delay is zero or
 * less. Suggestion changes from the service are copied into SuggestedResponses.
 */
using System.ComponentModel;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;


namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class IdaCaptionSuggestionsViewModel : ViewModelBase, IIdaCaptionSuggestionsViewModel
    {
        #region Properties

        [ObservableProperty]
        bool _isClosedCaptionsTranslationActive = false;

        /// <summary>
        /// Debounce window for publishing captions. A value of zero or less publishes on every
        /// received caption.
        /// </summary>
        public int CaptionUpdateDelayMs { get; set; } = 500;
        /// <summary>
        /// Once the list holds this many final captions, the oldest are removed before each new one
        /// is added; with 100 stored, the 101st final caption evicts the first.
        /// </summary>
        public int MaxFinalCaptions { get; set; } = 100;

        [ObservableProperty]
        private Models.IdaSuggestedResponseDMList _suggestedResponses = new Models.IdaSuggestedResponseDMList();

        [ObservableProperty]
        private IReadOnlyCollection<ContactClosedCaption> _finalCaptions = new List<ContactClosedCaption>();

        [ObservableProperty]
        private IReadOnlyCollection<ContactClosedCaption> _partialCaptions = new List<ContactClosedCaption>();

        #endregion Properties
        #region Private Members

        private readonly IIdaCaptionSuggestionService _idaSuggestionService;

        private readonly ICallService _callService;
        private readonly IContactsServiceSingleton _contactsService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Working stores written by the caption event. The bound properties only ever receive
        /// copies of them.
        /// </summary>
        private readonly List<ContactClosedCaption> _finalCaptionsList = new();
        private readonly Dictionary<string, ContactClosedCaption> _partialCaptionsDictionary = new();
        /// <summary>
        /// Guards both stores and captionUpdateTask. A non-null captionUpdateTask means a publish
        /// is already scheduled.
        /// </summary>
        private readonly object _captionLock = new();
        private Task? captionUpdateTask = null;
        private CancellationTokenSource captionUpdateCts = new();

        /// <summary>
        /// Tracks whether the subscriber registration and the event handler are in place, so start
        /// and stop each take effect once.
        /// </summary>
        private bool _isClosedCaptionsOn = false;

        #endregion Private Members

        #region Constructor

        public IdaCaptionSuggestionsViewModel(
            IIdaCaptionSuggestionService idaSuggestionService,
            ICallService callService,
            IContactsServiceSingleton contactsService,
            IMapper mapper
            )
        {
            _idaSuggestionService = idaSuggestionService;
            _idaSuggestionService.RegisterPropertyChangedCallback(nameof(IIdaCaptionSuggestionService.SuggestedResponses), HandleSuggestedResponsesChanged);

            _callService = callService;
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleCallStateChanged);
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), HandleCallStateChanged);
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.SystemCallLanguage), HandleSystemCallLanguageChanged);
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.ClosedCaptionsInfo), HandleClosedCaptionsInfoChanged);

            _contactsService = contactsService;
            _mapper = mapper;
        }
        /// <summary>
        /// Read from the service on each access and used as the CanExecute of the suggestion
        /// command.
        /// </summary>
        public bool IsSuggestionsEnabled => _idaSuggestionService.IsEnabled;

        [RelayCommand(CanExecute = nameof(IsSuggestionsEnabled))]
        private async Task GetSuggestionAsync(ContactClosedCaption? caption)
        {
            if (caption != null)
            {
                // Mark selected
                foreach (var c in FinalCaptions) { c.Selected = c == caption; }
                // Both lists are scanned, so picking a partial caption also clears a selection
                // held in the final list.
                foreach (var c in PartialCaptions) { c.Selected = c == caption; }

                // Get the context
                List<Services.Models.Ida.IdaMessage> messages = FinalCaptions.Select(c => new Services.Models.Ida.IdaMessage("", c.Contact?.UserId ?? "",
                                                                                                                              c.ClosedCaption.DisplayName, c.ClosedCaption.Text,
                                                                                                                              c.ClosedCaption.Timestamp)).ToList();
                // Partial captions are appended after the final ones. Their position does not
                // matter, because the history is sorted by Timestamp when passed on.
                messages.AddRange(PartialCaptions.Select(c => new Services.Models.Ida.IdaMessage("", c.Contact?.UserId ?? "",
                                                                                                       c.ClosedCaption.DisplayName, c.ClosedCaption.Text,
                                                                                                       c.ClosedCaption.Timestamp)));

                //  This is an approximation of IDA's algorithm to select the conversation context.
                //  - Set the last utterance to the selected caption
                //  - Uses All available captions of the call reguardless of time span
                //  - Yes, this means IDA is using caption text past the user's selection.  

                await _idaSuggestionService.GetSuggestionAsync(
                    request: new Services.Models.Ida.IdaMessage("", caption.Contact?.UserId ?? "",
                                                                      caption.ClosedCaption.DisplayName, caption.ClosedCaption.Text,
                                                                      caption.ClosedCaption.Timestamp),
                    history: messages.OrderBy(c => c.Timestamp));

            }
        }

        /// <summary>
        /// Builds a fresh list and assigns it, so the bound property changes once with the whole
        /// new set.
        /// </summary>
        private void HandleSuggestedResponsesChanged()
        {
            var newResponses = new Models.IdaSuggestedResponseDMList();
            foreach (var suggestion in _idaSuggestionService.SuggestedResponses)
            {
                newResponses.Add(new Models.IdaSuggestedResponseDM(suggestion));
            }
            SuggestedResponses = newResponses;
        }

        private void CallService_ClosedCaptionsReceived(object? sender, Services.ClosedCaptionsReceivedEventArgs e)
        {
            // Save the captions here

            var captionInfo = e.ClosedCaptionsReceivedInfo;
            var cc = new Models.Call.ClosedCaption(
                            Timestamp: captionInfo.Timestamp,
                            DisplayName: captionInfo.DisplayName,
                            Text: captionInfo.Text,
                            IsInCaptionLanguage: captionInfo.IsInCaptionLanguage);
            // The contact lookup happens outside the lock. A participant with no matching contact
            // gets a caption with a null contact, whose user id later becomes an empty string.
            var contact = _contactsService.Instance.FindContactById(captionInfo.ParticipantId);
            var contactDM = (contact != null) ? _mapper.Map<Models.ContactDM>(contact) : null;

            // A partial result replaces that participant's previous partial entry, so each speaker
            // has at most one in-progress caption. A final result drops the partial entry and
            // appends to the bounded list. Other result types are not stored.
            lock (_captionLock)
            if (captionInfo.ResultType == Services.Models.Call.CaptionResultType.Partial)
            {
                _partialCaptionsDictionary[captionInfo.ParticipantId] = new ContactClosedCaption(cc, contactDM);
            }
            else if (captionInfo.ResultType == Services.Models.Call.CaptionResultType.Final)
            {
                _partialCaptionsDictionary.Remove(captionInfo.ParticipantId);

                while (_finalCaptionsList.Count >= MaxFinalCaptions)
                {
                    _finalCaptionsList.RemoveAt(0);
                }
                _finalCaptionsList.Add(new ContactClosedCaption(cc, contactDM));
            }



            // Only the first caption after a publish schedules a new one. With the 500 ms default,
            // captions arriving at 0, 100 and 400 ms all appear together at about 500 ms.
            lock (_captionLock)
            if (captionUpdateTask == null)
            {
                if (CaptionUpdateDelayMs > 0)
                {
                    // The old token source is replaced so that a cancel from ClearCaptions reaches
                    // only the currently scheduled task.
                    captionUpdateCts.Dispose();
                    captionUpdateCts = new CancellationTokenSource();
                    var ct = captionUpdateCts.Token;
                    captionUpdateTask = Task.Run(async () =>
                    {
                        try
                        {
                            await Task.Delay(CaptionUpdateDelayMs, ct);
                            // Runs on a thread-pool thread, so the bound properties are assigned
                            // from that thread.
                            UpdateCaptions();
                        }
                        catch (TaskCanceledException)
                        { }
                        finally
                        {
                            // Cleared in finally so that, after cancellation or a publish, the
                            // next caption can schedule again.
                            lock (_captionLock) { captionUpdateTask = null; }
                        }

                    }, ct);
                }
                else
                {
                    // Called while _captionLock is held. The lock inside UpdateCaptions re-enters,
                    // because Monitor locks are reentrant for the same thread.
                    UpdateCaptions();
                }
            }
        }

        private void UpdateCaptions()
        {
            List<ContactClosedCaption> partial, final;
            // Copies are taken under the lock so later captions cannot change collections already
            // handed to the bound properties.
            lock (_captionLock)
            {
                partial = _partialCaptionsDictionary.Values.ToList();
                final = _finalCaptionsList.ToList();
            }
            PartialCaptions = partial;
            FinalCaptions = final;
        }

        private async Task StartClosedCaptionsAsync()
        {
            if (!_isClosedCaptionsOn)
            {
                // Set before awaiting registration, so a second call during the await does not
                // register twice. The handler is attached only after registration completes.
                _isClosedCaptionsOn = true;
                await _callService.RegisterClosedCaptionsSubscriberAsync(nameof(IdaCaptionSuggestionsViewModel));
                _callService.ClosedCaptionsReceived += CallService_ClosedCaptionsReceived;
            }
        }
        private async Task StopClosedCaptionsAsync()
        {
            if (_isClosedCaptionsOn)
            {
                // The handler is detached before unregistering, so no captions are stored while
                // the subscription winds down.
                _callService.ClosedCaptionsReceived -= CallService_ClosedCaptionsReceived;
                await _callService.UnregisterClosedCaptionsSubscriberAsync(nameof(IdaCaptionSuggestionsViewModel));
                ClearCaptions();

                _isClosedCaptionsOn = false;
            }
        }

        /// <summary>
        /// On Disconnected, the subscription is stopped, which also clears the captions. An
        /// inactive call that is not disconnected only clears the captions and keeps the
        /// subscription.
        /// </summary>
        private async void HandleCallStateChanged()
        {
            if (_callService.CallState == Services.Models.Call.CallState.Disconnected)
            {
                await StopClosedCaptionsAsync();
                ClearCaptions();
            }
            if (_callService.IsCallActive == false)
            {
                ClearCaptions();
            }
        }

        private async void HandleSystemCallLanguageChanged()
        {
            // Captions start only when a language is set while the call is Connected. A language
            // change in any other state starts nothing.
            if ((_callService.SystemCallLanguage != null) && (_callService.CallState == Services.Models.Call.CallState.Connected))
            {
                await StartClosedCaptionsAsync();
            }
        }

        private void HandleClosedCaptionsInfoChanged()
        {
            // Inactive captions clear the stored captions and suggestions but keep the
            // subscription. The translation flag is mirrored on every change.
            if (_callService.ClosedCaptionsInfo.IsActive == false)
            {
                ClearCaptions();
            }
            IsClosedCaptionsTranslationActive = _callService.ClosedCaptionsInfo.IsTranslationActive;
        }

        private void ClearCaptions()
        {
            // Suggestions are cleared first, outside the lock. Then a pending publish is cancelled
            // and marked done, so the next caption schedules a fresh one.
            _idaSuggestionService.ClearSuggestions();
            lock (_captionLock)
            {
                _finalCaptionsList.Clear();
                _partialCaptionsDictionary.Clear();
                if (captionUpdateTask != null)
                {
                    captionUpdateCts.Cancel();
                    captionUpdateTask = null;
                }
            }
            PartialCaptions = new List<ContactClosedCaption>();
            FinalCaptions = new List<ContactClosedCaption>();
        }

        #endregion
    }
}
