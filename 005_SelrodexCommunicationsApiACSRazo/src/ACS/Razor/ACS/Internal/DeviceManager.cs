/*
 * Mirrors the JavaScript device manager's microphones, speakers and cameras on the .NET side,
 * keeping each device's JS object reference so it can be passed back into later JS calls.
 * InitializeAsync registers JS event callbacks that call back into this instance. It then reads
 * whether speaker selection is available, the selected microphone and speaker, and the device
 * lists, and wraps each camera. A single SemaphoreSlim serialises initialization, the public
 * operations and the JS-invoked handlers, which all share these lists and selections.
 * DisposeAsyncCore first unregisters the callbacks, then disposes every held JS reference, the JS
 * device manager and the .NET reference that JS used to call back.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal partial class DeviceManager : IDeviceManager, IAsyncDisposable
    {
        /// <summary>
        /// Keyed by JS event name; each value is the handle JS returned when the callback was
        /// registered, kept so RemoveCallbacksAsync can unregister and dispose it. Dictionary.Add
        /// throws on an existing key, so callbacks can be registered only once per instance.
        /// </summary>
        private readonly Dictionary<string, IJSObjectReference> _jsDeviceManagerCallbacks = new Dictionary<string, IJSObjectReference>();

        private readonly ILogger _logger;
        private readonly AcsModule _acsModule;
        private readonly IJSObjectReference _jsDeviceManager;
        /// <summary>
        /// Handed to JS so the registered callbacks can invoke the [JSInvokable] handlers on this
        /// instance.
        /// </summary>
        private readonly DotNetObjectReference<DeviceManager> _thisDotNetRef;

        /// <summary>
        /// Each entry owns a JS object reference. The list is replaced as a whole, not edited, when
        /// initializing and after an audio device update.
        /// </summary>
        private List<AudioDeviceInfoInternal> _microphones = new List<AudioDeviceInfoInternal>();

        /// <summary>
        /// Stays empty when speaker selection is not available, because speakers are only queried
        /// in that case.
        /// </summary>
        private List<AudioDeviceInfoInternal> _speakers = new List<AudioDeviceInfoInternal>();

        /// <summary>
        /// Edited in place: cameras are appended on initialization and on "added" events, and
        /// removed by Id on "removed" events.
        /// </summary>
        private readonly List<VideoDeviceInfoInternal> _videoDevices = new List<VideoDeviceInfoInternal>();

        /// <summary>
        /// Null when JS reports no selection or the JS call fails, because
        /// GetSelectedMicrophoneAsync returns null on JSException.
        /// </summary>
        private AudioDeviceInfoInternal _selectedMicrophone;

        private AudioDeviceInfoInternal _selectedSpeaker;

        /// <summary>
        /// A count of 1 makes this an async mutex; unlike lock, it can be held across the awaits of
        /// JS interop calls.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new SemaphoreSlim(1, 1);

        private bool _disposed;

        private bool _initialized;

        public DeviceManager(
            AcsModule acsModule,
            IJSObjectReference jsDeviceManager)
        {
            _logger = Static.Logging.LoggerFactory.CreateLogger<DeviceManager>();
            _acsModule = acsModule;
            _jsDeviceManager = jsDeviceManager;
            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        public async ValueTask DisposeAsync()
        {
            // The standard async dispose pattern: the real work is in the overridable core, and
            // finalization is suppressed afterwards.
            await DisposeAsyncCore().ConfigureAwait(false);

            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            // Makes repeated DisposeAsync calls no-ops.
            if (_disposed == false)
            {
                // Unregistering first stops JS from calling the handlers while the references they
                // use are being disposed. RemoveCallbacksAsync also needs _jsDeviceManager, which
                // is still alive at this point.
                await RemoveCallbacksAsync().ConfigureAwait(false);

                await CleanUpAudioDevicesInternalAsync();

                foreach (var videoDeviceInfo in _videoDevices)
                {
                    await videoDeviceInfo.DisposeAsync().ConfigureAwait(false);
                }

                _videoDevices.Clear();

                // The JS device manager and the .NET callback reference are released last, after
                // everything registered on or derived from them.
                await _jsDeviceManager.DisposeAsync().ConfigureAwait(false);
                _thisDotNetRef.Dispose();

                // Set only after every step has succeeded, so if a step throws, a later
                // DisposeAsync starts again from the top.
                _disposed = true;
            }
        }

        public async Task InitializeAsync()
        {
            try
            {
                await _objLock.WaitAsync();

                // Callbacks are registered before the initial state is read. A handler fired
                // meanwhile waits on _objLock, which is held here, so its update is applied after
                // the initial snapshot is in place.
                await AddCallbacksAsync(_thisDotNetRef);

                IsSpeakerSelectionAvailable = await _acsModule.GetPropertyAsync<bool>(_jsDeviceManager, "isSpeakerSelectionAvailable");

                _selectedMicrophone = await GetSelectedMicrophoneAsync();
                _microphones = await GetMicrophonesAsync();

                // When speaker selection is unavailable, _selectedSpeaker stays null and _speakers
                // stays empty.
                if (IsSpeakerSelectionAvailable)
                {
                    _selectedSpeaker = await GetSelectedSpeakerAsync();
                    _speakers = await GetSpeakersAsync();
                }

                // Each camera comes back as a JS object reference; AddVideoDeviceInfoAsync keeps
                // it inside _videoDevices instead of disposing it.
                var jsVideoDevices = await _acsModule.InvokeAsync<IJSObjectReference[]>("getArrayFromMethodCall", _jsDeviceManager, "getCameras");

                foreach (var jsVideoDevice in jsVideoDevices)
                {
                    await AddVideoDeviceInfoAsync(jsVideoDevice);
                }

                // Reached only if every step succeeded; otherwise _initialized stays false and the
                // guarded methods keep throwing NotInitializedException.
                _initialized = true;
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// The state checks run under the lock. The anonymous object is serialised as { audio,
        /// video } for the JS call, and the JS result is deserialised into DevicePermissionResult.
        /// </summary>
        public async Task<DevicePermissionResult> AskDevicePermissionsAsync(
            bool audio,
            bool video)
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

                return await _jsDeviceManager.InvokeAsync<DevicePermissionResult>("askDevicePermission", new { audio, video });
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// Registers four callbacks. The audio one goes through the module's
        /// addAudioDevicesUpdatedCallback, and its handler receives a deserialised
        /// AudioDeviceUpdatedEventArgsInternal; the other three use AddCallbackAsync.
        /// </summary>
        private async Task AddCallbacksAsync(DotNetObjectReference<DeviceManager> dotNetRef)
        {
            var jsCallback = await _acsModule.AddCallbackAsync<DeviceManager>(_jsDeviceManager, "videoDevicesUpdated", dotNetRef, nameof(OnVideoDevicesUpdated), true);
            _jsDeviceManagerCallbacks.Add("videoDevicesUpdated", jsCallback);

            jsCallback = await _acsModule.InvokeAsync<IJSObjectReference>(
                "addAudioDevicesUpdatedCallback",
                _jsDeviceManager, 
                "audioDevicesUpdated", 
                dotNetRef, 
                nameof(OnAudioDevicesUpdated));
            _jsDeviceManagerCallbacks.Add("audioDevicesUpdated", jsCallback);

            jsCallback = await _acsModule.AddCallbackAsync<DeviceManager>(_jsDeviceManager, "selectedMicrophoneChanged", dotNetRef, nameof(OnSelectedMicrophoneChanged), true);
            _jsDeviceManagerCallbacks.Add("selectedMicrophoneChanged", jsCallback);

            jsCallback = await _acsModule.AddCallbackAsync<DeviceManager>(_jsDeviceManager, "selectedSpeakerChanged", dotNetRef, nameof(OnSelectedSpeakerChanged), true);
            _jsDeviceManagerCallbacks.Add("selectedSpeakerChanged", jsCallback);
        }

        /// <summary>
        /// Each callback is unregistered in JS before its handle is disposed. The dictionary is
        /// cleared only after the loop, because changing it during foreach would throw.
        /// </summary>
        private async Task RemoveCallbacksAsync()
        {
            foreach (var jsDeviceManagerCallback in _jsDeviceManagerCallbacks)
            {
                var eventName = jsDeviceManagerCallback.Key;
                var jsCallback = jsDeviceManagerCallback.Value;

                await _acsModule.RemoveCallbackAsync(_jsDeviceManager, eventName, jsCallback);
                await jsCallback.DisposeAsync();
            }

            _jsDeviceManagerCallbacks.Clear();
        }

        /// <summary>
        /// A JSException is logged and turned into null; any other exception propagates to the
        /// caller.
        /// </summary>
        private async Task<AudioDeviceInfoInternal?> GetSelectedMicrophoneAsync()
        {
            try
            {
                return await _acsModule.InvokeAsync<AudioDeviceInfoInternal>("getSelectedMicrophone", _jsDeviceManager);
            }
            catch (JSException jse)
            {
                _logger.LogError(jse, $"Exception in {nameof(GetSelectedMicrophoneAsync)}");

                return null;
            }
        }

        private async Task<AudioDeviceInfoInternal?> GetSelectedSpeakerAsync()
        {
            try
            {
                return await _acsModule.InvokeAsync<AudioDeviceInfoInternal>("getSelectedSpeaker", _jsDeviceManager);
            }
            catch (JSException jse)
            {
                _logger.LogError(jse, $"Exception in {nameof(GetSelectedSpeakerAsync)}");

                return null;
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when JS throws, so callers can enumerate the
        /// result without a null check.
        /// </summary>
        private async Task<List<AudioDeviceInfoInternal>> GetMicrophonesAsync()
        {
            try
            {
                var jsAudioDeviceInfos = await _acsModule.InvokeAsync<AudioDeviceInfoInternal[]>("getMicrophones", _jsDeviceManager);

                return jsAudioDeviceInfos.ToList();
            }
            catch (JSException jse)
            {
                _logger.LogError(jse, $"Exception in {nameof(GetMicrophonesAsync)}");

                return new List<AudioDeviceInfoInternal>();
            }
        }

        private async Task<List<AudioDeviceInfoInternal>> GetSpeakersAsync()
        {
            try
            {
                var jsAudioDeviceInfos = await _acsModule.InvokeAsync<AudioDeviceInfoInternal[]>("getSpeakers", _jsDeviceManager);

                return jsAudioDeviceInfos.ToList();
            }
            catch (JSException jse)
            {
                _logger.LogError(jse, $"Exception in {nameof(GetSpeakersAsync)}");

                return new List<AudioDeviceInfoInternal>();
            }
        }

        /// <summary>
        /// The selected devices come from their own JS calls, separate from the lists, so their
        /// references are disposed separately. Afterwards the selections are null and both lists
        /// are empty, ready for a reload.
        /// </summary>
        private async Task CleanUpAudioDevicesInternalAsync()
        {
            if (_selectedMicrophone != null)
            {
                await _selectedMicrophone.DisposeAsync().ConfigureAwait(false);
                _selectedMicrophone = null;
            }

            if (_selectedSpeaker != null)
            {
                await _selectedSpeaker.DisposeAsync().ConfigureAwait(false);
                _selectedSpeaker = null;
            }

            foreach (var microphone in _microphones)
            {
                await microphone.DisposeAsync().ConfigureAwait(false);
            }

            _microphones.Clear();

            foreach (var speaker in _speakers)
            {
                await speaker.DisposeAsync().ConfigureAwait(false);
            }

            _speakers.Clear();
        }

    }
}
