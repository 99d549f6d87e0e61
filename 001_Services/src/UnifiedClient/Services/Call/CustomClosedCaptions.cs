using Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// Represents an internal class for managing custom closed captions.
    /// </summary>
    /// <remarks>
    /// Custom closed captions can be enabled via the <see cref="Call.CustomClosedCaptions"/> in the call.
    /// </remarks>
    internal class CustomClosedCaptions : IDisposable
    {
        #region Fields
        private readonly Call _call;
        private readonly Selrodex.CommunicationsApi.ACS.RazorLib.ICustomClosedCaptions _acsCustomClosedCaptions;
        private bool _disposed;
        #endregion
        #region Properties
        /// <summary>
        /// Gets a <see cref="Models.Call.CustomClosedCaptionsInfo"/> instance containing information about the current custom closed captions.
        /// </summary>
        public Models.Call.CustomClosedCaptionsInfo Info
        {
            get => CreateCustomClosedCaptionsInfo();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomClosedCaptions"/> class with the specified call and custom closed captions.
        /// </summary>
        /// <param name="call">The <see cref="Call"/> instance associated with the closed captions.</param>
        /// <param name="acsCustomClosedCaptions">The <see cref="Selrodex.CommunicationsApi.ACS.RazorLib.ICustomClosedCaptions"/> instance used to manage closed captions.</param>
        public CustomClosedCaptions(Call call, Selrodex.CommunicationsApi.ACS.RazorLib.ICustomClosedCaptions acsCustomClosedCaptions)
        {
            _call = call;
            _acsCustomClosedCaptions = acsCustomClosedCaptions;
            _acsCustomClosedCaptions.IsActiveChanged += AcsCustomClosedCaptions_IsActiveChanged;
            _acsCustomClosedCaptions.IsRecognizerActiveChanged += AcsCustomClosedCaptions_IsRecognizerActiveChanged;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Releases all resources used by the <see cref="CustomClosedCaptions"/> instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="CustomClosedCaptions"/> instance and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _acsCustomClosedCaptions.IsActiveChanged -= AcsCustomClosedCaptions_IsActiveChanged;
                    _acsCustomClosedCaptions.IsRecognizerActiveChanged -= AcsCustomClosedCaptions_IsRecognizerActiveChanged;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Enables custom closed captions for a local spoken language.
        /// </summary>
        /// <param name="localSpokenLanguage">The spoken language.</param>
        /// <returns>A task that represents the asynchronous enabling operation.</returns>
        public async Task EnableAsync(string localSpokenLanguage)
        {
            await _acsCustomClosedCaptions.EnableAsync(localSpokenLanguage);
            _call.HandleCustomClosedCaptionsInfoUpdated();
        }

        /// <summary>
        /// Disables custom closed captions for a local spoken language.
        /// </summary>
        /// <returns>A task that represents the asynchronous disabling operation.</returns>
        public async Task DisableAsync()
        {
            await _acsCustomClosedCaptions.DisableAsync();
            _call.HandleCustomClosedCaptionsInfoUpdated();
        }
        #endregion

        #region Helpers
        private void AcsCustomClosedCaptions_IsRecognizerActiveChanged(object? sender, EventArgs e)
        {
            _call.HandleCustomClosedCaptionsInfoUpdated();
        }
        private void AcsCustomClosedCaptions_IsActiveChanged(object? sender, EventArgs e)
        {
            _call.HandleCustomClosedCaptionsInfoUpdated();
        }
        private Models.Call.CustomClosedCaptionsInfo CreateCustomClosedCaptionsInfo()
        {
            return new Models.Call.CustomClosedCaptionsInfo(
                IsActive: _acsCustomClosedCaptions.IsActive,
                IsEnabled: _acsCustomClosedCaptions.IsEnabled,
                IsRecognizerActive: _acsCustomClosedCaptions.IsRecognizerActive,
                LocalSpokenLanguage: _acsCustomClosedCaptions.LocalSpokenLanguage,
                SupportedLocalSpokenLanguages: _acsCustomClosedCaptions.SupportedLocalSpokenLanguages.Keys.ToList());
        }
        #endregion
    }
}
