using Selrodex.CommunicationsApi.ACS.RazorLib;
using System.Runtime.CompilerServices;

namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// Represents an internal class for managing local video streams.
    /// </summary>
    internal class LocalVideoStream : VideoStream
    {
        #region Fields
        /// <summary>
        /// The local video stream.
        /// </summary>
        private readonly ILocalVideoStream _acsLocalVideoStream;
        private bool _disposed;
        #endregion
        #region Properties
        /// <summary>
        /// Gets a <see cref="Models.Call.LocalVideoStreamInfo"/> instance containing information about the local video stream.
        /// </summary>
        public Models.Call.LocalVideoStreamInfo LocalVideoStreamInfo
        {
            get => CreateLocalVideoStreamInfo();
        }
        /// <summary>
        /// Gets the local video device.
        /// </summary>
        public VideoDeviceInfo VideoSource { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the local video stream information is updated.
        /// </summary>
        public event EventHandler? LocalVideoStreamInfoUpdated;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalVideoStream"/> class with the specified mapper and local video stream.
        /// </summary>
        /// <param name="mapper">The <see cref="AutoMapper.IMapper"/> used to map the objects.</param>
        /// <param name="acsLocalVideoStream">The <see cref="ILocalVideoStream"/> instance used to manage local video streams.</param>
        public LocalVideoStream(AutoMapper.IMapper mapper, Selrodex.CommunicationsApi.ACS.RazorLib.ILocalVideoStream acsLocalVideoStream) : base(mapper, acsLocalVideoStream)
        {
            _acsLocalVideoStream = acsLocalVideoStream;
            VideoSource = _acsLocalVideoStream.VideoSource;
            _acsLocalVideoStream.VideoSourceChanged += AcsLocalVideoStream_VideoSourceChanged;
            _acsLocalVideoStream.FlashlightEnabledChanged += AcsLocalVideoStream_FlashlightEnabledChanged;
            _acsLocalVideoStream.FlashlightSupportedChanged += AcsLocalVideoStream_FlashlightSupportedChanged;
        }
        #endregion

        /// <summary>
        /// Asynchronously releases the unmanaged resources used by the <see cref="LocalVideoStream"/>.
        /// </summary>
        /// <returns>A task that represents the asynchronous dispose operation.</returns>
        protected override async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                _acsLocalVideoStream.VideoSourceChanged -= AcsLocalVideoStream_VideoSourceChanged;
                _acsLocalVideoStream.FlashlightEnabledChanged -= AcsLocalVideoStream_FlashlightEnabledChanged;
                _acsLocalVideoStream.FlashlightSupportedChanged -= AcsLocalVideoStream_FlashlightSupportedChanged;
                await base.DisposeAsyncCore().ConfigureAwait(false);
                _disposed = true;
            }
        }
        #region Methods
        /// <summary>
        /// Starts the flashlight for the local video stream.
        /// </summary>
        /// <returns>A task that represents the asynchronous start operation.</returns>
        public async Task StartFlashlightAsync()
        {
            await _acsLocalVideoStream.StartFlashlightAsync();
        }

        /// <summary>
        /// Stops the flashlight for the local video stream.
        /// </summary>
        /// <returns>A task that represents the asynchronous stop operation.</returns>
        public async Task StopFlashlightAsync()
        {
            await _acsLocalVideoStream.StopFlashlightAsync();
        }

        /// <summary>
        /// Asynchronously switches the video source of the local video stream.
        /// </summary>
        /// <param name="acsVideoDeviceInfo">The video device information of the new source.</param>
        /// <returns>A task that represents the asynchronous switch operation.</returns>
        public async Task SwitchSourceAsync(VideoDeviceInfo acsVideoDeviceInfo)
        {
            if (VideoSource != acsVideoDeviceInfo)
            {
                await _acsLocalVideoStream.SwitchSourceAsync(acsVideoDeviceInfo);
            }
        }
        #endregion

        #region Helpers
        private void AcsLocalVideoStream_VideoSourceChanged(object? sender, VideoSourceChangedEventArgs e)
        {
            VideoSource = e.VideoSource;
        }
        private void AcsLocalVideoStream_FlashlightEnabledChanged(object? sender, EventArgs e)
        {
            LocalVideoStreamInfoUpdated?.Invoke(this, EventArgs.Empty);
        }
        private void AcsLocalVideoStream_FlashlightSupportedChanged(object? sender, EventArgs e)
        {
            LocalVideoStreamInfoUpdated?.Invoke(this, EventArgs.Empty);
        }
        private Models.Call.LocalVideoStreamInfo CreateLocalVideoStreamInfo()
        {
            return new Models.Call.LocalVideoStreamInfo(IsFlashlightEnabled: _acsLocalVideoStream.IsFlashlightEnabled, IsFlashlightSupported: _acsLocalVideoStream.IsFlashlightSupported);   
        }
        #endregion
    }
}
