using Selrodex.CommunicationsApi.ACS.RazorLib;


namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// Represents an internal class for managing local camera preview streams.
    /// </summary>
    internal class LocalCameraPreview : LocalVideoStream, ILocalCameraPreview
    {
        #region Fields
        /// <summary>
        /// The closable local video stream.
        /// </summary>
        private readonly Selrodex.CommunicationsApi.ACS.RazorLib.ICloseableLocalVideoStream _acsClosableLocalVideoStream;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalCameraPreview"/> class with the specified mapper and closable local video stream.
        /// </summary>
        /// <param name="mapper">The <see cref="AutoMapper.IMapper"/> used to map the objects.</param>
        /// <param name="acsClosableLocalVideoStream">The <see cref="Selrodex.CommunicationsApi.ACS.RazorLib.ICloseableLocalVideoStream"/> instance used to manage local video streams.</param>
        public LocalCameraPreview(AutoMapper.IMapper mapper, Selrodex.CommunicationsApi.ACS.RazorLib.ICloseableLocalVideoStream acsClosableLocalVideoStream) : base(mapper, acsClosableLocalVideoStream)
        {
            _acsClosableLocalVideoStream = acsClosableLocalVideoStream;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Asynchronously switches the video source of the local camera preview stream.
        /// </summary>
        /// <param name="videoDeviceInfo">The video device information of the new source.</param>
        /// <returns>A task that represents the asynchronous switch operation.</returns>
        public async Task SwitchSourceAsync(Models.Call.VideoDeviceInfo videoDeviceInfo)
        {
            await ((Selrodex.CommunicationsApi.ACS.RazorLib.ILocalVideoStream)_acsClosableLocalVideoStream).SwitchSourceAsync(_mapper.Map<Selrodex.CommunicationsApi.ACS.RazorLib.VideoDeviceInfo>(videoDeviceInfo));
        }

        /// <summary>
        /// Asynchronously closes the local camera preview stream.
        /// </summary>
        /// <returns>A task that represents the asynchronous close operation.</returns>
        public async Task CloseAsync()
        {
            await _acsClosableLocalVideoStream.CloseAsync();
        }
        #endregion
    }
}
