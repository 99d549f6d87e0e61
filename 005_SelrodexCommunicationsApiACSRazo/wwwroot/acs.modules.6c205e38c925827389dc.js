// ACS interop module of Selrodex.CommunicationsApi.ACS.RazorLib: the functions the library's C# calls over the ACS Calling and Speech SDKs.
import {
    AzureCommunicationTokenCredential, AzureLogger, CallClient, CommunicationIdentityClient, Features, LocalVideoStream,
    VideoStreamRenderer, getIdentifierRawId, setLogLevel
} from '../Azure.Communication.Calling.Web/calling.js';
import { AudioConfig, ResultReason, SpeechTranslationConfig, TranslationRecognizer } from '../Azure.Communication.Calling.Web/speech.js';

const ref = obj => DotNet.createJSObjectReference(obj);
const isPrimitive = value => value === null || ['string', 'number', 'boolean'].includes(typeof value);
const report = promise => promise?.catch?.(e => console.error('ACS interop callback failed', e));

// Logging

export function enableLogging(logLevel, logToConsole, dotNetRef, methodName) {
    setLogLevel(logLevel);
    AzureLogger.log = (...args) => {
        if (logToConsole) console.log(...args);
        if (dotNetRef) report(dotNetRef.invokeMethodAsync(methodName, args.map(a => typeof a === 'string' ? a : JSON.stringify(a)).join(' ')));
    };
}

export function logObjectToConsole(obj) { console.log(obj); }

// Tokens and identifiers

export async function getAcsToken(userId, connectionString) {
    const { token } = await new CommunicationIdentityClient(connectionString).getToken({ communicationUserId: userId }, ['voip']);
    return token;
}

export function createTokenCredential(token, refreshProactively, dotNetRef, methodName) {
    if (!dotNetRef) return new AzureCommunicationTokenCredential(token);
    return new AzureCommunicationTokenCredential({
        token,
        refreshProactively: !!refreshProactively,
        tokenRefresher: async () => {
            const refreshed = await dotNetRef.invokeMethodAsync(methodName);
            if (!refreshed) throw new Error('The ACS token could not be refreshed.');
            return refreshed;
        }
    });
}

export function getCommunicationIdentifierId(identifier) {
    return identifier ? identifier.communicationUserId || identifier.microsoftTeamsUserId || getIdentifierRawId(identifier) : '';
}

function identifierModel(identifier) {
    const kind = identifier.kind ? identifier.kind[0].toUpperCase() + identifier.kind.slice(1) : 'Unknown';
    return {
        kind: ['CommunicationUser', 'PhoneNumber', 'MicrosoftTeamsUser', 'MicrosoftBot'].includes(kind) ? kind : 'Unknown',
        communicationUserId: identifier.communicationUserId ?? '',
        microsoftTeamsUserId: identifier.microsoftTeamsUserId ?? '',
        id: getIdentifierRawId(identifier) ?? ''
    };
}

// Generic access to SDK objects

export function isPropertyNull(obj, propertyName) { return obj?.[propertyName] === null || obj?.[propertyName] === undefined; }

export function getProperty(obj, propertyName) { return obj[propertyName] ?? null; }

export function getNestedProperty(obj, propertyNames) { return propertyNames.reduce((o, name) => o?.[name], obj) ?? null; }

export function getArrayOfJSObjectsProperty(obj, propertyName) { return (obj?.[propertyName] ?? []).map(ref); }

export async function getArrayFromMethodCall(obj, methodName) { return ((await obj[methodName]()) ?? []).map(ref); }

// Events: an event's argument object reaches .NET as a JS object reference (disposed after the handler unless it keeps it);
// a property-changed event without arguments passes the new value of the property it names, when that is a plain value.
export function addCallback(obj, eventName, dotNetRef, dotNetMethodName, disposeEventArgs = true) {
    const handler = async args => {
        if (args !== undefined && args !== null && typeof args === 'object') {
            const argsRef = ref(args);
            try { await dotNetRef.invokeMethodAsync(dotNetMethodName, argsRef); }
            finally { if (disposeEventArgs) DotNet.disposeJSObjectReference(argsRef); }
            return;
        }
        const propertyName = eventName.endsWith('Changed') ? eventName[0].toLowerCase() + eventName.slice(1, -'Changed'.length) : undefined;
        if (propertyName && propertyName in obj && isPrimitive(obj[propertyName])) await dotNetRef.invokeMethodAsync(dotNetMethodName, obj[propertyName]);
        else await dotNetRef.invokeMethodAsync(dotNetMethodName);
    };
    const wrapper = { handler: args => report(handler(args)) };
    obj.on(eventName, wrapper.handler);
    return wrapper;
}

export function removeCallback(obj, eventName, callbackWrapper) { obj?.off(eventName, callbackWrapper.handler); }

// Call client, environment and devices

export function createCallClient() { return new CallClient(); }

export async function getEnvironmentInfoAsync(callClient) { return await callClient.getEnvironmentInfo(); }

const audioDeviceInfo = device => device ? {
    deviceType: device.deviceType, id: device.id, isSystemDefault: !!device.isSystemDefault, name: device.name, jsInstance: ref(device)
} : null;

export function getSelectedMicrophone(deviceManager) { return audioDeviceInfo(deviceManager.selectedMicrophone); }

export function getSelectedSpeaker(deviceManager) { return audioDeviceInfo(deviceManager.selectedSpeaker); }

export async function getMicrophones(deviceManager) { return (await deviceManager.getMicrophones()).map(audioDeviceInfo); }

export async function getSpeakers(deviceManager) { return (await deviceManager.getSpeakers()).map(audioDeviceInfo); }

export function addAudioDevicesUpdatedCallback(deviceManager, eventName, dotNetRef, dotNetMethodName) {
    const wrapper = {
        handler: ({ added, removed }) => report(dotNetRef.invokeMethodAsync(dotNetMethodName, {
            added: added.map(audioDeviceInfo), removed: removed.map(audioDeviceInfo)
        }))
    };
    deviceManager.on(eventName, wrapper.handler);
    return wrapper;
}

// Streams

export function createLocalVideoStream(source) { return new LocalVideoStream(source); }

export async function getMediaStream(stream) { return await stream.getMediaStream(); }

// Call features

export function getSpotlightFeature(call) { return call.feature(Features.Spotlight); }

export function getDominantSpeakersFeature(call) { return call.feature(Features.DominantSpeakers); }

export function getUserFacingDiagnosticsFeatureForMedia(call) { return call.feature(Features.UserFacingDiagnostics).media; }

export function getMediaStatsCollector(call) {
    return call.feature(Features.MediaStats).createCollector({ aggregationInterval: 10, dataPointsPerAggregation: 1 });
}

export function getClosedCaptionsFeature(call) { return call.feature(Features.Captions).captions; }

export function getDataChannelFeature(call) { return call.feature(Features.DataChannel); }

export function getCallRecordingFeature(call) { return call.feature(Features.Recording); }

export async function getServerCallId(call) { return await call.info.getServerCallId(); }

export function addClosedCaptionsReceivedCallback(captions, eventName, dotNetRef, dotNetMethodName) {
    const wrapper = {
        handler: data => report(dotNetRef.invokeMethodAsync(dotNetMethodName, {
            identifier: identifierModel(data.speaker.identifier),
            displayName: data.speaker.displayName ?? '',
            captionLanguage: data.captionLanguage ?? '',
            captionText: data.captionText ?? '',
            resultType: data.resultType,
            spokenLanguage: data.spokenLanguage ?? '',
            spokenText: data.spokenText ?? '',
            timestamp: data.timestamp
        }))
    };
    captions.on(eventName, wrapper.handler);
    return wrapper;
}

// Snapshots: a frame of a participant's stream goes into the image cache under its object URL, which is returned.

function findStream(call, participantId, streamType, isLocal) {
    if (isLocal) {
        return call.localVideoStreams.find(s => streamType === 'ScreenSharing' ? s.mediaStreamType === 'ScreenSharing' : s.mediaStreamType !== 'ScreenSharing');
    }
    const participant = call.remoteParticipants.find(p => getCommunicationIdentifierId(p.identifier) === participantId || getIdentifierRawId(p.identifier) === participantId);
    return participant?.videoStreams.find(s => s.mediaStreamType === streamType && s.isAvailable);
}

async function playing(mediaStream) {
    const video = document.createElement('video');
    video.muted = true; video.playsInline = true; video.srcObject = mediaStream;
    await video.play();
    if (!video.videoWidth) await new Promise(resolve => video.addEventListener('resize', resolve, { once: true }));
    return video;
}

export async function captureFrame(call, participantId, streamType, isLocal, cameraFlash, renderRequestId, imageCache) {
    const stream = findStream(call, participantId, streamType, isLocal);
    if (!stream) throw new Error(`No ${streamType} stream to capture for ${participantId}`);
    const mediaStream = await stream.getMediaStream();
    const track = mediaStream.getVideoTracks()[0];
    if (!track) throw new Error('The stream has no video');
    const flash = isLocal && cameraFlash === 'auto' && isFlashlightSupported(mediaStream) && !track.getSettings().torch;
    if (flash) { await startFlashlightAsync(mediaStream); await new Promise(r => setTimeout(r, 300)); }
    try {
        const video = await playing(mediaStream);
        const canvas = document.createElement('canvas');
        canvas.width = video.videoWidth; canvas.height = video.videoHeight;
        canvas.getContext('2d').drawImage(video, 0, 0);
        video.srcObject = null;
        const blob = await new Promise(resolve => canvas.toBlob(resolve, 'image/jpeg', 0.92));
        const objectUrl = URL.createObjectURL(blob);
        await imageCache.addImageAsync(objectUrl, objectUrl, canvas.width, canvas.height);
        return objectUrl;
    } finally {
        if (flash) await stopFlashlightAsync(mediaStream);
    }
}

// Rendering

export function createVideoStreamRenderer(stream) { return new VideoStreamRenderer(stream); }

export function updateViewVideoElementProperties(view) {
    const video = view?.target?.querySelector('video');
    if (!video) return;
    video.setAttribute('playsinline', '');
    video.setAttribute('autoplay', '');
    video.muted = true;
    video.disablePictureInPicture = true;
}

// A container that left the page before the call reached here (a tile removed as it was shown) comes as null: there is nothing to place or clear.
export function addViewToVideoContainer(videoContainer, view) {
    if (videoContainer && view.target.parentElement !== videoContainer) videoContainer.appendChild(view.target);
    view.target.querySelector('video')?.play().catch(() => { });
}

export function removeViewFromVideoContainer(videoContainer, view) {
    if (videoContainer && view.target.parentElement === videoContainer) videoContainer.removeChild(view.target);
}

export function removeChildrenFromElement(element) {
    while (element?.firstChild) element.removeChild(element.firstChild);
}

// Raw media streams: a canvas whose pictures are sent as video.

export function createRawMediaStream(width, height, fps) {
    const canvas = document.createElement('canvas');
    canvas.width = width; canvas.height = height;
    const context = canvas.getContext('2d');
    context.fillStyle = '#000';
    context.fillRect(0, 0, width, height);
    const mediaStream = fps ? canvas.captureStream(fps) : canvas.captureStream();
    return { jsCanvas: ref(canvas), jsMediaStream: ref(mediaStream) };
}

export function destroyRawMediaStream(mediaStream) { mediaStream.getTracks().forEach(t => t.stop()); }

function frameDrawn(mediaStream, requestFrame) { if (requestFrame) mediaStream?.getVideoTracks()[0]?.requestFrame?.(); }

export function drawRandomRectOnCanvas(canvas, mediaStream, requestFrame) {
    const context = canvas.getContext('2d');
    const w = Math.random() * canvas.width / 2, h = Math.random() * canvas.height / 2;
    context.fillStyle = `hsl(${Math.floor(Math.random() * 360)}, 70%, 50%)`;
    context.fillRect(Math.random() * (canvas.width - w), Math.random() * (canvas.height - h), w, h);
    frameDrawn(mediaStream, requestFrame);
}

export async function putImageDataOnCanvas(canvas, mediaStream, bytes, width, height, requestFrame) {
    const context = canvas.getContext('2d');
    if (width > 0 && height > 0 && bytes.length === width * height * 4) {
        if (canvas.width !== width || canvas.height !== height) { canvas.width = width; canvas.height = height; }
        context.putImageData(new ImageData(new Uint8ClampedArray(bytes.buffer, bytes.byteOffset, bytes.length), width, height), 0, 0);
    } else {
        const bitmap = await createImageBitmap(new Blob([bytes]));
        canvas.width = width > 0 ? width : bitmap.width; canvas.height = height > 0 ? height : bitmap.height;
        context.drawImage(bitmap, 0, 0, canvas.width, canvas.height);
        bitmap.close();
    }
    frameDrawn(mediaStream, requestFrame);
}

async function imageSource(imageId) {
    const element = document.getElementById(imageId);
    if (element instanceof HTMLImageElement || element instanceof HTMLCanvasElement || element instanceof HTMLVideoElement) return element;
    const image = new Image();
    image.crossOrigin = 'anonymous';
    image.src = element?.getAttribute?.('src') ?? imageId;
    await image.decode();
    return image;
}

export async function putImageOnCanvas(canvas, mediaStream, imageId, maxWidth, maxHeight, requestFrame) {
    const image = await imageSource(imageId);
    const sourceWidth = image.naturalWidth || image.videoWidth || image.width, sourceHeight = image.naturalHeight || image.videoHeight || image.height;
    if (!sourceWidth || !sourceHeight) return;
    const scale = Math.min(1, maxWidth / sourceWidth, maxHeight / sourceHeight);
    const width = Math.round(sourceWidth * scale), height = Math.round(sourceHeight * scale);
    if (canvas.width !== width || canvas.height !== height) { canvas.width = width; canvas.height = height; }
    canvas.getContext('2d').drawImage(image, 0, 0, width, height);
    frameDrawn(mediaStream, requestFrame);
}

export function updateCanvasSize(canvas, mediaStream, width, height, requestFrame) {
    const context = canvas.getContext('2d');
    const copy = canvas.width && canvas.height ? context.getImageData(0, 0, canvas.width, canvas.height) : undefined;
    canvas.width = width; canvas.height = height;
    if (copy) context.putImageData(copy, 0, 0);
    frameDrawn(mediaStream, requestFrame);
}

// Flashlight (camera torch)

export function isFlashlightSupported(mediaStream) {
    const track = mediaStream?.getVideoTracks()[0];
    return !!track?.getCapabilities?.().torch;
}

export async function startFlashlightAsync(mediaStream) {
    await mediaStream.getVideoTracks()[0].applyConstraints({ advanced: [{ torch: true }] });
}

export async function stopFlashlightAsync(mediaStream) {
    await mediaStream.getVideoTracks()[0].applyConstraints({ advanced: [{ torch: false }] });
}

// Local recording: the video of a stream drawn on a canvas, mixed with local and remote audio, recorded by a MediaRecorder.

export async function createRecordingMediaStreamManager(mediaStream, maxWidth, maxHeight) {
    const video = await playing(mediaStream);
    const scale = Math.min(1, maxWidth / video.videoWidth, maxHeight / video.videoHeight);
    const canvas = document.createElement('canvas');
    canvas.width = Math.round(video.videoWidth * scale); canvas.height = Math.round(video.videoHeight * scale);
    const context = canvas.getContext('2d');
    const output = canvas.captureStream(30);
    let timer, audioContext, localGain;
    return {
        startDrawing() {
            clearInterval(timer);
            timer = setInterval(() => context.drawImage(video, 0, 0, canvas.width, canvas.height), 1000 / 30);
        },
        getMediaStream() { return output; },
        addMixedAudioTrack(localAudio, remoteAudio, isMuted) {
            audioContext = new AudioContext();
            const destination = audioContext.createMediaStreamDestination();
            if (localAudio?.getAudioTracks().length) {
                localGain = audioContext.createGain();
                localGain.gain.value = isMuted ? 0 : 1;
                audioContext.createMediaStreamSource(localAudio).connect(localGain).connect(destination);
            }
            if (remoteAudio?.getAudioTracks().length) audioContext.createMediaStreamSource(remoteAudio).connect(destination);
            destination.stream.getAudioTracks().forEach(t => output.addTrack(t));
            return true;
        },
        muteLocalAudioTrack() { if (localGain) localGain.gain.value = 0; },
        unmuteLocalAudioTrack() { if (localGain) localGain.gain.value = 1; },
        dispose() {
            clearInterval(timer);
            output.getTracks().forEach(t => t.stop());
            video.srcObject = null;
            audioContext?.close();
        }
    };
}

export function createMediaRecorderManager(mediaStream, dotNetRef, onIsRecordingActiveChanged, onRecordingBlobAvailable) {
    let recorder;
    const mimeType = ['video/webm;codecs=vp8,opus', 'video/webm', 'video/mp4'].find(t => MediaRecorder.isTypeSupported(t));
    return {
        startRecording(recordingId, timesliceMs) {
            if (recorder?.state === 'recording') return false;
            try {
                const chunks = [];
                recorder = new MediaRecorder(mediaStream, mimeType ? { mimeType } : undefined);
                recorder.ondataavailable = e => { if (e.data.size) chunks.push(e.data); };
                recorder.onstart = () => report(dotNetRef.invokeMethodAsync(onIsRecordingActiveChanged, recordingId, true));
                recorder.onstop = async () => {
                    const blobUrl = URL.createObjectURL(new Blob(chunks, { type: recorder.mimeType || mimeType }));
                    await report(dotNetRef.invokeMethodAsync(onRecordingBlobAvailable, recordingId, blobUrl));
                    await report(dotNetRef.invokeMethodAsync(onIsRecordingActiveChanged, recordingId, false));
                };
                recorder.start(timesliceMs);
                return true;
            } catch (e) {
                console.error('MediaRecorder could not start', e);
                return false;
            }
        },
        stopRecording() {
            if (recorder?.state !== 'recording') return false;
            recorder.stop();
            return true;
        },
        dispose() { if (recorder?.state === 'recording') recorder.stop(); }
    };
}

// Speech translation for custom captions

export function createTranslationRecognizer(authorizationToken, region, microphoneId, recognitionLanguage, targetLanguage,
    dotNetRef, onRecognizing, onRecognized, onCancelled) {
    const config = SpeechTranslationConfig.fromAuthorizationToken(authorizationToken, region);
    config.speechRecognitionLanguage = recognitionLanguage;
    config.addTargetLanguage(targetLanguage);
    const recognizer = new TranslationRecognizer(config, AudioConfig.fromMicrophoneInput(microphoneId));
    const send = (method, result) => report(dotNetRef.invokeMethodAsync(method, targetLanguage, result.text ?? '', result.translations.get(targetLanguage) ?? ''));
    recognizer.recognizing = (_, e) => send(onRecognizing, e.result);
    recognizer.recognized = (_, e) => { if (e.result.reason === ResultReason.TranslatedSpeech) send(onRecognized, e.result); };
    recognizer.canceled = (_, e) => report(dotNetRef.invokeMethodAsync(onCancelled, e.errorCode));
    return recognizer;
}

export function startContinuousRecognition(recognizer) {
    return new Promise((resolve, reject) => recognizer.startContinuousRecognitionAsync(resolve, e => reject(new Error(e))));
}

export function stopContinuousRecognition(recognizer) {
    return new Promise((resolve, reject) => recognizer.stopContinuousRecognitionAsync(resolve, e => reject(new Error(e))));
}

export function closeTranslationRecognizer(recognizer) { recognizer.close(); }

export function setAuthorizationToken(recognizer, authorizationToken) { recognizer.authorizationToken = authorizationToken; }
