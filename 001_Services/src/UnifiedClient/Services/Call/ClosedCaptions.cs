using Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// Represents an internal class for managing closed captions.
    /// </summary>
    /// <remarks>
    /// Closed captions can be enabled via the <see cref="Call.ClosedCaptions"/> in the call.
    /// </remarks>
    internal class ClosedCaptions : IDisposable
    {
        #region Fields
        private readonly AutoMapper.IMapper _mapper;
        private readonly Call _call;
        private readonly Selrodex.CommunicationsApi.ACS.RazorLib.IClosedCaptions _acsClosedCaptions;
        private bool _disposed;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a <see cref="Models.Call.ClosedCaptionsInfo"/> instance containing information about the current closed captions.
        /// </summary>
        public Models.Call.ClosedCaptionsInfo Info
        {
            get => CreateClosedCaptionsInfo();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ClosedCaptions"/> class with the specified mapper, call and closed captions.
        /// </summary>
        /// <param name="mapper">The <see cref="AutoMapper.IMapper"/> used to map the objects.</param>
        /// <param name="call">The <see cref="Call"/> instance associated with the closed captions.</param>
        /// <param name="acsClosedCaptions">The <see cref="Selrodex.CommunicationsApi.ACS.RazorLib.IClosedCaptions"/> instance used to manage closed captions.</param>
        public ClosedCaptions(AutoMapper.IMapper mapper, Call call, Selrodex.CommunicationsApi.ACS.RazorLib.IClosedCaptions acsClosedCaptions)
        {
            _mapper = mapper;
            _call = call;
            _acsClosedCaptions = acsClosedCaptions;
            _acsClosedCaptions.IsActiveChanged += AcsClosedCaptions_IsActiveChanged;
            _acsClosedCaptions.CaptionsReceived += AcsClosedCaptions_CaptionsReceived;
            _acsClosedCaptions.CaptionLanguageChanged += AcsClosedCaptions_CaptionLanguageChanged;
            _acsClosedCaptions.SpokenLanguageChanged += AcsClosedCaptions_SpokenLanguageChanged;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Releases all resources used by the <see cref="ClosedCaptions"/> instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ClosedCaptions"/> instance and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _acsClosedCaptions.IsActiveChanged -= AcsClosedCaptions_IsActiveChanged;
                    _acsClosedCaptions.CaptionsReceived -= AcsClosedCaptions_CaptionsReceived;
                    _acsClosedCaptions.CaptionLanguageChanged -= AcsClosedCaptions_CaptionLanguageChanged;
                    _acsClosedCaptions.SpokenLanguageChanged -= AcsClosedCaptions_SpokenLanguageChanged;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Registers a subscriber for closed captions.
        /// </summary>
        /// <param name="token">The authentication token of the user.</param>
        /// <param name="spokenLanguage">The spoken language of the user.</param>
        /// <returns>A task that represents the asynchronous Registration operation.</returns>
        public async Task RegisterSubscriberAsync(string token, string spokenLanguage)
        {
            await _acsClosedCaptions.RegisterSubscriberAsync(token, spokenLanguage);
        }

        /// <summary>
        /// Unregister a subscriber for closed captions.
        /// </summary>
        /// <param name="token">The token used to (un)register the subscriber.</param>
        /// <returns>A task that represents the asynchronous Deregistration operation.</returns>
        public async Task UnregisterSubscriberAsync(string token)
        {
            await _acsClosedCaptions.UnregisterSubscriberAsync(token);
        }

        /// <summary>
        /// Sets the spoken language for closed captions.
        /// </summary>
        /// <param name="language">The spoken language.</param>
        /// <returns>A task that represents the asynchronous setting operation.</returns>
        public async Task SetSpokenLanguageAsync(string language)
        {
            await _acsClosedCaptions.SetSpokenLanguageAsync(language);
        }

        /// <summary>
        /// Sets the caption language for closed captions.
        /// </summary>
        /// <param name="language">The caption language.</param>
        /// <returns>A task that represents the asynchronous setting operation.</returns>
        public async Task SetCaptionLanguageAsync(string language)
        {
            await _acsClosedCaptions.SetCaptionLanguageAsync(language);
        }
        #endregion

        #region Helpers
        private void AcsClosedCaptions_IsActiveChanged(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.CaptionsActiveChangedEventArgs e)
        {
            _call.HandleClosedCaptionsInfoUpdated();
        }
        private void AcsClosedCaptions_CaptionsReceived(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.CaptionsReceivedEventArgs e)
        {
            Selrodex.CommunicationsApi.ACS.RazorLib.Caption? preferredCaption = null;
            Selrodex.CommunicationsApi.ACS.RazorLib.Caption? captionInRequestedLanguage = null;
            // Select Caption in Caption Language
            if (!string.IsNullOrWhiteSpace(_acsClosedCaptions.CaptionLanguage))
            {
                captionInRequestedLanguage = preferredCaption = e.GetCaptionForLanguage(_acsClosedCaptions.CaptionLanguage);
            }
            // Select Caption in Local Spoken Language
            if (preferredCaption == null || preferredCaption.Value.IsValid == false)
            {
                if (!string.IsNullOrWhiteSpace(_acsClosedCaptions.SpokenLanguage))
                {
                    preferredCaption = e.GetCaptionForLanguage(_acsClosedCaptions.SpokenLanguage);
                }
            }
            // Select any preferred caption
            if (preferredCaption == null || preferredCaption.Value.IsValid == false)
            {
                preferredCaption = e.Captions.Values.FirstOrDefault();
            }
            if (preferredCaption != null)
            {
                if (preferredCaption.Value.IsValid == true)
                {
                    var closedCaptionReceived = new Models.Call.ClosedCaptionsReceivedInfo
                    {
                        DisplayName = e.DisplayName,
                        IsInCaptionLanguage = Nullable.Equals(captionInRequestedLanguage, preferredCaption),
                        IsTextTranslation = preferredCaption.Value.IsTextTranslation,
                        Language = preferredCaption.Value.Language,
                        ParticipantId = e.Identifier.Id,
                        ResultType = _mapper.Map<Models.Call.CaptionResultType>(e.ResultType),
                        Source = _mapper.Map<Models.Call.CaptionSource>(preferredCaption.Value.Source),
                        Text = preferredCaption.Value.Text,
                        Timestamp = e.Timestamp
                    };
                    _call.HandleClosedCaptionsReceived(closedCaptionReceived);
                }
            }
        }
        private void AcsClosedCaptions_SpokenLanguageChanged(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.CaptionsLanguageChangedEventArgs e)
        {
            _call.HandleClosedCaptionsInfoUpdated();
        }
        private void AcsClosedCaptions_CaptionLanguageChanged(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.CaptionsLanguageChangedEventArgs e)
        {
            _call.HandleClosedCaptionsInfoUpdated();
        }
        private Models.Call.ClosedCaptionsInfo CreateClosedCaptionsInfo()
        {
            return new Models.Call.ClosedCaptionsInfo(
                CaptionLanguage: _acsClosedCaptions.CaptionLanguage,
                SpokenLanguage: _acsClosedCaptions.SpokenLanguage,
                Kind: _acsClosedCaptions.Kind,
                IsActive: _acsClosedCaptions.IsActive,
                IsTranslationActive: _acsClosedCaptions.IsTranslationActive,
                SupportedCaptionLanguages: _acsClosedCaptions.SupportedCaptionLanguages.Keys.ToList(),
                SupportedSpokenLanguages: _acsClosedCaptions.SupportedSpokenLanguages
            );
        }
        #endregion
    }
}
