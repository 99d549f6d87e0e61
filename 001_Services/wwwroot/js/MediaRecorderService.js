// Records a media stream in time slices; each slice is handed to .NET as an object URL.
const MimeTypes = ['video/webm;codecs=vp9,opus', 'video/webm;codecs=vp8,opus', 'video/webm', 'video/mp4'];

class MediaRecorderManager {
    constructor(stream, dotNetRef, onIsRecordingActiveChanged, onRecordingBlobAvailable) {
        this.stream = stream;
        this.dotNetRef = dotNetRef;
        this.onActive = onIsRecordingActiveChanged;
        this.onBlob = onRecordingBlobAvailable;
        this.recorder = null;
        this.recordingId = null;
    }

    startRecording(recordingId, timesliceMs) {
        if (this.recorder && this.recorder.state !== 'inactive') return false;
        try {
            const mimeType = MimeTypes.find(t => MediaRecorder.isTypeSupported(t));
            const recorder = new MediaRecorder(this.stream, mimeType ? { mimeType } : undefined);
            this.recorder = recorder;
            this.recordingId = recordingId;
            recorder.ondataavailable = e => {
                if (e.data && e.data.size > 0) {
                    this.dotNetRef.invokeMethodAsync(this.onBlob, recordingId, URL.createObjectURL(e.data));
                }
            };
            recorder.onstart = () => this.dotNetRef.invokeMethodAsync(this.onActive, recordingId, true);
            recorder.onstop = () => {
                // Let the last dataavailable event go first.
                setTimeout(() => this.dotNetRef.invokeMethodAsync(this.onActive, recordingId, false), 0);
            };
            recorder.onerror = e => {
                console.error('MediaRecorder error', e.error);
                if (recorder.state !== 'inactive') recorder.stop();
            };
            recorder.start(timesliceMs);
            return true;
        } catch (e) {
            console.error('startRecording failed', e);
            return false;
        }
    }

    stopRecording() {
        if (!this.recorder || this.recorder.state === 'inactive') return false;
        this.recorder.stop();
        return true;
    }

    dispose() {
        if (this.recorder && this.recorder.state !== 'inactive') {
            this.recorder.ondataavailable = null;
            this.recorder.onstop = null;
            this.recorder.stop();
        }
        this.recorder = null;
    }
}

export function createMediaRecorderManager(stream, dotNetRef, onIsRecordingActiveChanged, onRecordingBlobAvailable) {
    return new MediaRecorderManager(stream, dotNetRef, onIsRecordingActiveChanged, onRecordingBlobAvailable);
}
