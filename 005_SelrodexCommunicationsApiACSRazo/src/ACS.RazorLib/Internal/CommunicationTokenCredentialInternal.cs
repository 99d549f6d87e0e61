using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    /// <summary>
    /// Bridge the Javascript CommunicationTokenCredential with our C# instance of CommunicationTokenCredential
    /// </summary>
    internal class CommunicationTokenCredentialInternal : IDisposable
    {
        private readonly AcsModule _acsModule;
        private readonly CommunicationTokenCredential _communicationTokenCredential;
        // Store this....otherwise this variable gets immediately cleaned up and the JS Callback fails.
        private readonly DotNetObjectReference<CommunicationTokenCredentialInternal> _thisDotNetRef;

        private bool disposed = false;

        /// <summary>
        /// Implementations should rely upon <see cref="CreateTokenCredentialAsync"/> method
        /// </summary>
        /// <param name="acsModule"></param>
        /// <param name="communicationTokenCredential"></param>
        public CommunicationTokenCredentialInternal(AcsModule acsModule, CommunicationTokenCredential communicationTokenCredential)
        {
            _acsModule = acsModule;
            _communicationTokenCredential = communicationTokenCredential;

            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        /// <summary>
        /// Frees the resources of the <see cref="DotNetObjectReference{TValue}"/>
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the resources of the <see cref="DotNetObjectReference{TValue}"/>
        /// </summary>
        /// <param name="disposing">
        /// Whether to free the resources associated with this instance.
        /// When <c>false</c>, we are in the middle of being finalized and any references we hold to other finalizable
        /// objects may have already been finalized.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _thisDotNetRef?.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Create Javascript CommunicationTokenCredential
        /// </summary>
        /// <returns>IJSObjectReference to the Javascript CommunicationTokenCredential</returns>
        public async Task<IJSObjectReference> CreateTokenCredentialAsync()
        {
            return await _acsModule.InvokeAsync<IJSObjectReference>("createTokenCredential",
                                       _communicationTokenCredential.InitialToken,
                                       _communicationTokenCredential.RefreshProactively,
                                       _thisDotNetRef,
                                       nameof(TokenRefreshCallback));
        }

        /// <summary>
        /// JS Interop None-sync method that wraps Func<Task<string?>> CommunicationTokenCredential.RefreshCallback
        /// </summary>
        /// <returns>A task that represents the whose Task<string?> CommunicationTokenCredential.RefreshCallback</returns>
        [JSInvokable]
        public async Task<string?> TokenRefreshCallback()
        {
            return (_communicationTokenCredential.RefreshCallback != null) ? await _communicationTokenCredential.RefreshCallback.Invoke() : null;
        }
    }
}
