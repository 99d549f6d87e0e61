/*
 * Exposes the device state to callers, converting the internal records into public AudioDeviceInfo
 * and VideoDeviceInfo values whose JS references stay inside this class. Public methods create
 * local video streams from a camera or a raw media stream and select the active microphone or
 * speaker. The [JSInvokable] handlers apply device and selection changes that JS reports. The
 * public instance methods and the handlers take _objLock and check _disposed, and most also check
 * _initialized, before using the shared lists. The handlers raise their .NET events only after
 * releasing the lock, so subscribers run outside it. The nested records pair device data with its
 * JS object reference and dispose that reference.
 */
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal partial class DeviceManager : IDeviceManager, IAsyncDisposable
    {
        /// <summary>
        /// Set once by InitializeAsync; it decides whether speakers and the selected speaker are
        /// ever loaded.
        /// </summary>
        public bool IsSpeakerSelectionAvailable { get; private set; }

        /// <summary>
        /// A new AudioDeviceInfo is built on every read; returns null when no microphone is
        /// selected.
        /// </summary>
        public AudioDeviceInfo SelectedMicrophone
        {
            get
            {
                if (_selectedMicrophone == null)
                {
                    return null;
                }

                return ConvertToAudioDeviceInfo(_selectedMicrophone);
            }
        }

        public AudioDeviceInfo SelectedSpeaker
        {
            get
            {
                if (_selectedSpeaker == null)
                {
                    return null;
                }

                return ConvertToAudioDeviceInfo(_selectedSpeaker);
            }
        }

        /// <summary>
        /// Returns a converted copy, so later device updates do not change a list a caller already
        /// holds.
        /// </summary>
        public IReadOnlyList<AudioDeviceInfo> Microphones
        {
            get
            {
                return _microphones.Select(x => ConvertToAudioDeviceInfo(x)).ToList().AsReadOnly();
            }
        }

        public IReadOnlyList<AudioDeviceInfo> Speakers
        {
            get
            {
                return _speakers.Select(x => ConvertToAudioDeviceInfo(x)).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Only the public VideoDeviceInfo values are exposed; the paired JS references stay in
        /// _videoDevices.
        /// </summary>
        public IReadOnlyList<VideoDeviceInfo> VideoDevices
        {
            get
            {
                return _videoDevices.Select(x => x.VideoDeviceInfo).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Argument JS passes to OnAudioDevicesUpdated. DisposeAsync releases the JS reference of
        /// every added and removed entry.
        /// </summary>
        internal record AudioDeviceUpdatedEventArgsInternal
        (
            AudioDeviceInfoInternal[] Added,
            AudioDeviceInfoInternal[] Removed
        ) : IAsyncDisposable
        {
            public async ValueTask DisposeAsync()
            {
                foreach (var added in Added)
                {
                    await added.DisposeAsync();
                }

                foreach (var removed in Removed)
                {
                    await removed.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// One audio device as deserialised from JS. DeviceType is kept as text and parsed into
        /// AudioDeviceType on conversion. JsInstance is what selectMicrophone and selectSpeaker
        /// receive.
        /// </summary>
        internal record AudioDeviceInfoInternal
        (
            string DeviceType,
            string Id,
            bool IsSystemDefault,
            string Name,
            IJSObjectReference JsInstance
        ) : IAsyncDisposable
        {
            public ValueTask DisposeAsync()
            {
                return JsInstance.DisposeAsync();
            }
        }

        /// <summary>
        /// Pairs a public camera description with the JS camera object that local video streams are
        /// created from.
        /// </summary>
        private sealed record VideoDeviceInfoInternal
        (
            VideoDeviceInfo VideoDeviceInfo,
            IJSObjectReference JsInstance
        ) : IAsyncDisposable
        {
            public ValueTask DisposeAsync()
            {
                return JsInstance.DisposeAsync();
            }
        }


        public event EventHandler<AudioDevicesUpdatedEventArgs> AudioDevicesUpdated;

        public event EventHandler SelectedMicrophoneChanged;

        public event EventHandler SelectedSpeakerChanged;

        public event EventHandler<VideoDevicesUpdatedEventArgs> VideoDevicesUpdated;

        /// <summary>
        /// Resolves null when the camera's Id is not in _videoDevices or its entry has no JS
        /// instance.
        /// </summary>
        public async Task<IJSObjectReference?> CreateLocalVideoStreamJSObjectReferenceAsync(VideoDeviceInfo videoDeviceInfo)
        {
            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    throw DisposedException();
                }

                if (_initialized == false)
                {
                    throw NotInitializedException();
                }

                return await CreateLocalVideoStreamJSObjectReferenceAsyncInternal(videoDeviceInfo);
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// Resolves null unless the argument is a RawMediaStream with a JS media stream.
        /// </summary>
        public async Task<IJSObjectReference?> CreateLocalVideoStreamJSObjectReferenceAsync(IRawMediaStream rawMediaStream)
        {
            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    throw DisposedException();
                }

                if (_initialized == false)
                {
                    throw NotInitializedException();
                }

                return await CreateLocalVideoStreamJSObjectReferenceAsyncInternal(rawMediaStream);
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// The lock is held across creating the LocalVideoStream wrapper, which receives this
        /// manager. Returns null when the camera is unknown and no JS stream could be created.
        /// </summary>
        public async Task<ICloseableLocalVideoStream> CreateLocalVideoStreamPreviewAsync(
            VideoDeviceInfo videoDeviceInfo,
            CreateViewOptions defaultViewOptions = null)
        {
            LocalVideoStream localVideoStream = null;

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    throw DisposedException();
                }

                if (_initialized == false)
                {
                    throw NotInitializedException();
                }

                var jsLocalVideoStream = await CreateLocalVideoStreamJSObjectReferenceAsyncInternal(videoDeviceInfo);

                if (jsLocalVideoStream != null)
                {
                    localVideoStream = await LocalVideoStream.CreateLocalVideoStreamAsync(_acsModule, this, jsLocalVideoStream, string.Empty, defaultViewOptions, true);
                }
            }
            finally
            {
                _objLock.Release();
            }

            return localVideoStream;
        }

        public async Task<ICloseableLocalVideoStream> CreateLocalVideoStreamPreviewAsync(
            IRawMediaStream rawMediaStream,
            CreateViewOptions defaultViewOptions = null)
        {
            LocalVideoStream localVideoStream = null;

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    throw DisposedException();
                }

                if (_initialized == false)
                {
                    throw NotInitializedException();
                }

                // Unlike the camera overload, the JS stream comes from the RawMediaStream itself
                // and false is passed to CreateLocalVideoStreamAsync; any other IRawMediaStream
                // implementation yields null.
                if (rawMediaStream is RawMediaStream rms)
                {
                    var jsLocalVideoStream = await rms.CreateLocalVideoStreamAsync();

                    if (jsLocalVideoStream != null)
                    {
                        localVideoStream = await LocalVideoStream.CreateLocalVideoStreamAsync(_acsModule, this, jsLocalVideoStream, string.Empty, defaultViewOptions, false);
                    }
                }
            }
            finally
            {
                _objLock.Release();
            }

            return localVideoStream;
        }

        /// <summary>
        /// Returns the very reference stored in _videoDevices, which this manager disposes in
        /// DisposeAsyncCore while the camera is still listed.
        /// </summary>
        public async Task<IJSObjectReference?> GetVideoDeviceInfoJSObjectReference(VideoDeviceInfo videoDevice)
        {
            IJSObjectReference? jsVideoDeviceInfo = null;

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    throw DisposedException();
                }

                if (_initialized == false)
                {
                    throw NotInitializedException();
                }

                // Matches by Id only and takes the first match.
                var videoDeviceInfoInternal = _videoDevices.FirstOrDefault(x => x.VideoDeviceInfo.Id == videoDevice.Id);

                if (videoDeviceInfoInternal != null)
                {
                    if (videoDeviceInfoInternal.JsInstance != null)
                    {
                        jsVideoDeviceInfo = videoDeviceInfoInternal.JsInstance;
                    }
                }
            }
            finally
            {
                _objLock.Release();
            }

            return jsVideoDeviceInfo;
        }

        /// <summary>
        /// Unlike the guarded methods, this neither throws on disposal nor checks initialization.
        /// The lock covers only the lookup, and the JS call runs after it is released, so
        /// OnSelectedMicrophoneChanged, which takes the same lock, is not blocked by it.
        /// </summary>
        public async Task SelectMicrophoneAsync(AudioDeviceInfo microphoneDevice)
        {
            AudioDeviceInfoInternal? microphoneDeviceInfoInternal;

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    //Task still completes.
                    return;
                }

                // An unknown Id gives null, so JS then receives null as the device to select.
                microphoneDeviceInfoInternal = _microphones.FirstOrDefault(x => x.Id == microphoneDevice.Id);
            }
            finally
            {
                _objLock.Release();
            }

            try
            {
                // A JSException is logged and swallowed, so the returned task still completes
                // successfully.
                await _jsDeviceManager.InvokeVoidAsync("selectMicrophone", microphoneDeviceInfoInternal?.JsInstance);
            }
            catch (JSException jse)
            {
                _logger.LogError(jse, $"Exception in {nameof(SelectMicrophoneAsync)}");
            }
        }

        public async Task SelectSpeakerAsync(AudioDeviceInfo speakerDevice)
        {
            AudioDeviceInfoInternal? speakerDeviceInfoInternal;

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    return;
                }

                // As with microphones, an unknown Id leads to null being passed to selectSpeaker.
                speakerDeviceInfoInternal = _speakers.FirstOrDefault(x => x.Id == speakerDevice.Id);
            }
            finally
            {
                _objLock.Release();
            }

            try
            {
                await _jsDeviceManager.InvokeVoidAsync("selectSpeaker", speakerDeviceInfoInternal?.JsInstance);
            }
            catch (JSException jse)
            {
                _logger.LogError(jse, $"Exception in {nameof(SelectSpeakerAsync)}");
            }
        }

        /// <summary>
        /// Cameras are updated incrementally. Added JS references are kept, while removed ones
        /// serve only as an Id lookup and are then disposed. For example, one camera plugged in and
        /// none removed gives added=[camera], removed=[] and one VideoDevicesUpdated event; a
        /// removal whose Id is not listed leaves changed false.
        /// </summary>
        [JSInvokable]
        public async Task OnVideoDevicesUpdated(
            IJSObjectReference jsVideoDevicesUpdatedEventArgs)
        {
            var changed = false;
            var added = new List<VideoDeviceInfo>();
            var removed = new List<VideoDeviceInfo>();

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    return;
                }

                var jsAddedVideoDevices = await _acsModule.GetArrayPropertyAsync(jsVideoDevicesUpdatedEventArgs, "added");
                var jsRemovedVideoDevices = await _acsModule.GetArrayPropertyAsync(jsVideoDevicesUpdatedEventArgs, "removed");

                foreach (var jsVideoDevice in jsAddedVideoDevices)
                {
                    // Ownership of jsVideoDevice passes to _videoDevices, so it is not disposed in
                    // this loop.
                    var videoDeviceInfo = await AddVideoDeviceInfoAsync(jsVideoDevice);

                    added.Add(videoDeviceInfo);

                    changed = true;
                }

                foreach (var jsVideoDevice in jsRemovedVideoDevices)
                {
                    var videoDeviceInfo = await RemoveVideoDeviceInfoAsync(jsVideoDevice);

                    if (videoDeviceInfo != null)
                    {
                        removed.Add(videoDeviceInfo.Value);

                        changed = true;
                    }

                    // Disposed whether or not a matching entry was found, since only its Id was
                    // needed.
                    await jsVideoDevice.DisposeAsync();
                }
            }
            finally
            {
                _objLock.Release();
            }

            // Raised after the lock is released, so a subscriber can call back into this manager
            // without waiting on it.
            if (changed == true)
            {
                VideoDevicesUpdated?.Invoke(this, new VideoDevicesUpdatedEventArgs(added, removed));
            }
        }

        /// <summary>
        /// Unlike cameras, audio lists are not edited per entry. Any change discards all audio
        /// references and reloads both selections and both lists from JS. For example, adding one
        /// headset gives added.Count 1, so changed is true, everything is reloaded and the event
        /// carries that headset.
        /// </summary>
        [JSInvokable]
        public async Task OnAudioDevicesUpdated(
            AudioDeviceUpdatedEventArgsInternal eventArgs)
        {
            var changed = false;
            var added = new List<AudioDeviceInfo>();
            var removed = new List<AudioDeviceInfo>();

            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    return;
                }

                // Converted to public values before DisposeAsync releases the JS references inside
                // eventArgs.
                added = eventArgs.Added.Select(x => ConvertToAudioDeviceInfo(x)).ToList();

                removed = eventArgs.Removed.Select(x => ConvertToAudioDeviceInfo(x)).ToList();

                changed = added.Count > 0 || removed.Count > 0;

                // Runs whether or not anything changed, so the references JS sent with the event
                // are always released.
                await eventArgs.DisposeAsync();

                if (changed == true)
                {
                    await CleanUpAudioDevicesInternalAsync();

                    _selectedMicrophone = await GetSelectedMicrophoneAsync();
                    _microphones = await GetMicrophonesAsync();

                    if (IsSpeakerSelectionAvailable == true)
                    {
                        _selectedSpeaker = await GetSelectedSpeakerAsync();
                        _speakers = await GetSpeakersAsync();
                    }
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changed == true)
            {
                AudioDevicesUpdated?.Invoke(this, new AudioDevicesUpdatedEventArgs(added, removed));
            }
        }

        /// <summary>
        /// The old selection's JS reference is released before the new one is fetched. The event
        /// fires on every call except after disposal, where the early return skips it.
        /// </summary>
        [JSInvokable]
        public async Task OnSelectedMicrophoneChanged()
        {
            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    return;
                }

                if (_selectedMicrophone != null)
                {
                    await _selectedMicrophone.DisposeAsync().ConfigureAwait(false);
                    _selectedMicrophone = null;
                }

                _selectedMicrophone = await GetSelectedMicrophoneAsync();
            }
            finally
            {
                _objLock.Release();
            }

            SelectedMicrophoneChanged?.Invoke(this, EventArgs.Empty);
        }

        [JSInvokable]
        public async Task OnSelectedSpeakerChanged()
        {
            try
            {
                await _objLock.WaitAsync();

                if (_disposed == true)
                {
                    return;
                }

                if (_selectedSpeaker != null)
                {
                    await _selectedSpeaker.DisposeAsync().ConfigureAwait(false);
                    _selectedSpeaker = null;
                }

                // Without speaker selection the selected speaker stays null, but
                // SelectedSpeakerChanged is still raised.
                if (IsSpeakerSelectionAvailable == true)
                {
                    _selectedSpeaker = await GetSelectedSpeakerAsync();
                }
            }
            finally
            {
                _objLock.Release();
            }

            SelectedSpeakerChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Static, so it can be used without an instance. Each property is a separate JS round
        /// trip, and an unrecognised deviceType becomes VideoDeviceType.Unknown.
        /// </summary>
        public static async Task<VideoDeviceInfo> CreateVideoDeviceInfoFromJSObjectReferenceAsync(
            AcsModule acsModule,
            IJSObjectReference jsVideoDeviceInfo)
        {
            var deviceType = await acsModule.GetPropertyAsync<string>(jsVideoDeviceInfo, "deviceType");
            var id = await acsModule.GetPropertyAsync<string>(jsVideoDeviceInfo, "id");
            var name = await acsModule.GetPropertyAsync<string>(jsVideoDeviceInfo, "name");

            return new VideoDeviceInfo(ConvertStringToVideoDeviceType(deviceType), id, name);
        }

        private async Task<IJSObjectReference?> CreateLocalVideoStreamJSObjectReferenceAsyncInternal(
            VideoDeviceInfo videoDeviceInfo)
        {
            var videoDeviceInfoInernal = _videoDevices.FirstOrDefault(x => x.VideoDeviceInfo.Id == videoDeviceInfo.Id);
            IJSObjectReference? jsLocalVideoStream = null;

            if (videoDeviceInfoInernal != null)
            {
                if (videoDeviceInfoInernal.JsInstance != null)
                {
                    jsLocalVideoStream = await _acsModule.CreateLocalVideoStreamAsync(videoDeviceInfoInernal.JsInstance);
                }
            }

            return jsLocalVideoStream;
        }

        private async Task<IJSObjectReference?> CreateLocalVideoStreamJSObjectReferenceAsyncInternal(IRawMediaStream rawMediaStream)
        {
            IJSObjectReference? jsLocalVideoStream = null;

            if (rawMediaStream is RawMediaStream rms)
            {
                if (rms.JsMediaStream != null)
                {
                    jsLocalVideoStream = await _acsModule.CreateLocalVideoStreamAsync(rms.JsMediaStream);
                }
            }

            return jsLocalVideoStream;
        }

        /// <summary>
        /// Entries are appended without checking for an existing Id. RemoveVideoDeviceInfoAsync
        /// later removes every entry that shares an Id.
        /// </summary>
        private async Task<VideoDeviceInfo> AddVideoDeviceInfoAsync(
            IJSObjectReference jsVideoDevice)
        {
            var videoDeviceInfo = await CreateVideoDeviceInfoFromJSObjectReferenceAsync(_acsModule, jsVideoDevice);
            _videoDevices.Add(new VideoDeviceInfoInternal(videoDeviceInfo, jsVideoDevice));

            return videoDeviceInfo;
        }

        /// <summary>
        /// Returns null when no listed camera has the JS object's Id, or when that Id is null,
        /// empty or whitespace; such cameras are never removed.
        /// </summary>
        private async Task<VideoDeviceInfo?> RemoveVideoDeviceInfoAsync(
            IJSObjectReference jsVideoDevice)
        {
            VideoDeviceInfo? removedVideoDeviceInfo = null;
            var id = await _acsModule.GetPropertyAsync<string>(jsVideoDevice, "id");

            var videoDeviceInterernal = _videoDevices.FirstOrDefault(x => x.VideoDeviceInfo.Id == id);

            if (videoDeviceInterernal != null)
            {
                if (!string.IsNullOrWhiteSpace(videoDeviceInterernal.VideoDeviceInfo.Id))
                {
                    _videoDevices.RemoveAll(x => x.VideoDeviceInfo.Id == id);
                    removedVideoDeviceInfo = videoDeviceInterernal.VideoDeviceInfo;
                }
            }

            return removedVideoDeviceInfo;
        }

        private static AudioDeviceInfo ConvertToAudioDeviceInfo(AudioDeviceInfoInternal audioDeviceInfoInternal)
        {
            return new AudioDeviceInfo(
                ConvertStringToAudioDeviceType(audioDeviceInfoInternal.DeviceType),
                audioDeviceInfoInternal.Id,
                audioDeviceInfoInternal.IsSystemDefault,
                audioDeviceInfoInternal.Name);
        }

        /// <summary>
        /// The parse ignores case; null or unrecognised text gives Unknown. Enum.TryParse also
        /// accepts numeric text, so "7" parses to the value 7 even if no member has it.
        /// </summary>
        private static VideoDeviceType ConvertStringToVideoDeviceType(string deviceType)
        {
            if (Enum.TryParse(deviceType, true, out VideoDeviceType videoDeviceType) == false)
            {
                return VideoDeviceType.Unknown;
            }

            return videoDeviceType;
        }

        /// <summary>
        /// Same rules as ConvertStringToVideoDeviceType: case-insensitive, with Unknown as the
        /// fallback.
        /// </summary>
        private static AudioDeviceType ConvertStringToAudioDeviceType(string audioDeviceType)
        {
            if (Enum.TryParse(audioDeviceType, true, out AudioDeviceType returnAudioDeviceType) == false)
            {
                return AudioDeviceType.Unknown;
            }

            return returnAudioDeviceType;
        }

        /// <summary>
        /// Only builds the exception; callers throw it after taking _objLock.
        /// </summary>
        private static InvalidOperationException DisposedException()
        {
            return new InvalidOperationException($"{nameof(DeviceManager)} has been disposed.");
        }
        private static InvalidOperationException NotInitializedException()
        {
            return new InvalidOperationException($"{nameof(DeviceManager)} has not been initialized properly.");
        }
    }
}
