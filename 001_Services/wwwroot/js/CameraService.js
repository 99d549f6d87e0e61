// Browser camera: lists cameras, shows one in a <video>, captures still images, torch, and the stream for recording.
let stream = null;
let video = null;
let isRecordingActive = false;

const videoTrack = () => stream?.getVideoTracks()[0] ?? null;
const stopStream = s => s?.getTracks().forEach(t => t.stop());

function facingFromName(name) {
    const n = (name ?? '').toLowerCase();
    if (/front|user|facetime|selfie/.test(n)) return 'front';
    if (/back|rear|environment|world/.test(n)) return 'back';
    return '';
}

function facingFromTrack(track) {
    const mode = track?.getSettings?.().facingMode ?? track?.getCapabilities?.().facingMode?.[0];
    return mode === 'user' ? 'front' : mode === 'environment' ? 'back' : '';
}

export async function promptForPermission(alsoPromptForAudio) {
    const s = await navigator.mediaDevices.getUserMedia({ video: true, audio: !!alsoPromptForAudio });
    stopStream(s);
}

export async function getAvailableCamerasAsync(defaultName) {
    const devices = await navigator.mediaDevices.enumerateDevices();
    return devices.filter(d => d.kind === 'videoinput')
        .map(d => ({ id: d.label || defaultName, deviceId: d.deviceId, facing: '', width: 0, height: 0 }));
}

export async function startVideoAsync(defaultName, videoElement, deviceId) {
    stopStream(stream);
    const constraints = { video: deviceId ? { deviceId: { exact: deviceId } } : { facingMode: 'user' }, audio: false };
    stream = await navigator.mediaDevices.getUserMedia(constraints);
    video = videoElement;
    video.srcObject = stream;
    video.muted = true;
    video.playsInline = true;
    await video.play().catch(() => { });
    const track = videoTrack();
    const settings = track.getSettings();
    return {
        id: track.label || defaultName,
        deviceId: settings.deviceId ?? deviceId ?? '',
        facing: facingFromTrack(track) || facingFromName(track.label),
        width: settings.width ?? video.videoWidth,
        height: settings.height ?? video.videoHeight
    };
}

export function resumeVideo() {
    if (video && stream) {
        if (video.srcObject !== stream) video.srcObject = stream;
        video.play().catch(() => { });
    }
}

export function stopVideo() {
    stopStream(stream);
    stream = null;
    if (video) video.srcObject = null;
}

export async function getCameraFacingAsync(deviceId, name) {
    const track = videoTrack();
    if (track && track.getSettings().deviceId === deviceId) {
        const facing = facingFromTrack(track);
        if (facing) return facing;
    }
    return facingFromName(name);
}

async function labelForFacing(mode) {
    const track = videoTrack();
    if (track && track.getSettings().facingMode === mode) return track.label;
    const devices = (await navigator.mediaDevices.enumerateDevices()).filter(d => d.kind === 'videoinput');
    const wanted = mode === 'user' ? 'front' : 'back';
    return devices.find(d => facingFromName(d.label) === wanted)?.label ?? null;
}

export const getFrontCameraAsync = () => labelForFacing('user');
export const getBackCameraAsync = () => labelForFacing('environment');

export async function captureImageAsync(name, flash, imageCache) {
    if (!video || !stream) throw new Error('The camera is not started.');
    const track = videoTrack();
    let blob = null;
    if ('ImageCapture' in window && track) {
        try {
            const capture = new ImageCapture(track);
            const caps = await capture.getPhotoCapabilities();
            const options = caps.fillLightMode?.includes(flash) ? { fillLightMode: flash } : {};
            blob = await capture.takePhoto(options);
        } catch {
            blob = null;
        }
    }
    let width = video.videoWidth;
    let height = video.videoHeight;
    if (blob) {
        const bitmap = await createImageBitmap(blob);
        width = bitmap.width;
        height = bitmap.height;
        bitmap.close();
    } else {
        const canvas = document.createElement('canvas');
        canvas.width = width;
        canvas.height = height;
        canvas.getContext('2d').drawImage(video, 0, 0, width, height);
        blob = await new Promise(resolve => canvas.toBlob(resolve, 'image/jpeg', 0.92));
    }
    const image = { id: name, blobUrl: URL.createObjectURL(blob), width, height };
    await imageCache?.addImageAsync(name, image.blobUrl, width, height);
    return image;
}

export function getRecordingStream() {
    if (!stream) return { success: false, jsRecordingStream: null };
    return { success: true, jsRecordingStream: DotNet.createJSObjectReference(stream) };
}

export function setIsRecordingActive(active) {
    isRecordingActive = !!active;
    video?.classList.toggle('camera-recording', isRecordingActive);
}

export function isFlashlightSupported() {
    return !!videoTrack()?.getCapabilities?.().torch;
}

export async function startFlashlightAsync() {
    await videoTrack()?.applyConstraints({ advanced: [{ torch: true }] });
}

export async function stopFlashlightAsync() {
    await videoTrack()?.applyConstraints({ advanced: [{ torch: false }] });
}
