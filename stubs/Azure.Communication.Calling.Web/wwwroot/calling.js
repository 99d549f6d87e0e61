// Stand-in for the ACS Calling Web SDK (@azure/communication-calling, with the identity client and logger it is used with): calls run in this browser,
// signalled through the backend's stand-in of the calling service (a WebSocket per call agent), with the media carried by WebRTC between the browsers.

const levels = { verbose: 0, info: 1, warning: 2, error: 3 };
let logLevel = levels.error;
export const AzureLogger = { log: (...args) => console.log(...args) };
export function setLogLevel(level) { logLevel = levels[level] ?? levels.error; }
function log(level, ...args) { if (levels[level] >= logLevel) AzureLogger.log(`azure:communication-calling:${level}`, ...args); }

export const Features = {
    Spotlight: 'Spotlight', DominantSpeakers: 'DominantSpeakers', UserFacingDiagnostics: 'UserFacingDiagnostics',
    MediaStats: 'MediaStats', Captions: 'Captions', DataChannel: 'DataChannel', Recording: 'Recording'
};

class Emitter {
    #handlers = new Map();
    on(event, handler) { if (!this.#handlers.has(event)) this.#handlers.set(event, new Set()); this.#handlers.get(event).add(handler); }
    off(event, handler) { this.#handlers.get(event)?.delete(handler); }
    emit(event, args) {
        for (const handler of [...(this.#handlers.get(event) ?? [])]) {
            try { const r = args === undefined ? handler() : handler(args); r?.catch?.(e => log('error', event, e)); }
            catch (e) { log('error', event, e); }
        }
    }
}

const uuid = () => crypto.randomUUID();
const kindOf = mri => /^8:(acs|spool|dod-acs|gcch-acs):/.test(mri) ? 'communicationUser'
    : /^8:(orgid|dod|gcch|teamsvisitor):/.test(mri) ? 'microsoftTeamsUser'
    : mri.startsWith('4:') ? 'phoneNumber' : mri.startsWith('28:') ? 'microsoftBot' : 'unknown';

export function createIdentifierFromRawId(rawId) {
    const kind = kindOf(rawId);
    const identifier = { kind, rawId };
    if (kind === 'communicationUser') identifier.communicationUserId = rawId;
    else if (kind === 'microsoftTeamsUser') identifier.microsoftTeamsUserId = rawId;
    else if (kind === 'phoneNumber') identifier.phoneNumber = rawId.slice(2);
    else if (kind === 'microsoftBot') identifier.botId = rawId.slice(3);
    else identifier.id = rawId;
    return identifier;
}

export function getIdentifierRawId(identifier) {
    return identifier.rawId || identifier.communicationUserId || identifier.microsoftTeamsUserId
        || (identifier.phoneNumber && `4:${identifier.phoneNumber}`) || (identifier.botId && `28:${identifier.botId}`) || identifier.id;
}

function decodeToken(token) {
    try { return JSON.parse(atob(token.split('.')[1].replace(/-/g, '+').replace(/_/g, '/'))); } catch { return {}; }
}

const encode = obj => btoa(JSON.stringify(obj)).replace(/\+/g, '-').replace(/\//g, '_').replace(/=+$/, '');

export class CommunicationIdentityClient {
    #endpoint;
    constructor(connectionString) { this.#endpoint = /endpoint=([^;]+)/i.exec(connectionString)?.[1] ?? ''; }
    async getToken(user, scopes) {
        const expiresOn = new Date(Date.now() + 24 * 3600 * 1000);
        const skypeid = getIdentifierRawId(user).replace(/^8:/, '');
        const payload = { skypeid, scp: 1792, csi: Math.floor(Date.now() / 1000), exp: Math.floor(expiresOn / 1000), resourceId: this.#endpoint, scopes };
        return { token: `${encode({ alg: 'none', typ: 'JWT' })}.${encode(payload)}.`, expiresOn };
    }
}

export class AzureCommunicationTokenCredential {
    #token; #refresher; #timer;
    constructor(options) {
        const o = typeof options === 'string' ? { token: options } : options;
        this.#token = o.token; this.#refresher = o.tokenRefresher;
        if (o.refreshProactively && this.#refresher) this.#schedule();
    }
    #expiresOn() { const exp = decodeToken(this.#token ?? '').exp; return exp ? exp * 1000 : Number.MAX_SAFE_INTEGER; }
    #schedule() {
        clearTimeout(this.#timer);
        const due = this.#expiresOn() - 10 * 60 * 1000 - Date.now();
        if (due < 2 ** 31) this.#timer = setTimeout(() => this.#refresh().then(() => this.#schedule(), e => log('error', 'token refresh failed', e)), Math.max(due, 0));
    }
    async #refresh() { this.#token = await this.#refresher(); }
    async getToken() {
        if ((!this.#token || this.#expiresOn() <= Date.now()) && this.#refresher) await this.#refresh();
        return { token: this.#token, expiresOnTimestamp: this.#expiresOn() };
    }
    dispose() { clearTimeout(this.#timer); }
}

// Signalling through the calling service named by the token's issuer: it carries each message to the agents of the users the message
// names, or else to all in its conversation.
async function connectSignalling(token, onMessage) {
    const url = new URL(`${decodeToken(token).iss ?? `${location.origin}/acs`}/calling`);
    url.protocol = url.protocol === 'https:' ? 'wss:' : 'ws:';
    url.searchParams.set('access_token', token);
    const socket = new WebSocket(url);
    socket.onmessage = e => onMessage(JSON.parse(e.data));
    await new Promise((resolve, reject) => { socket.onopen = resolve; socket.onerror = () => reject(new Error('The calling service is not reachable')); });
    return socket;
}

function browserInfo() {
    const ua = navigator.userAgent;
    const browser = /Edg\/([\d.]+)/.exec(ua) ? ['Edge', /Edg\/([\d.]+)/.exec(ua)[1]]
        : /Chrome\/([\d.]+)/.exec(ua) ? ['Chrome', /Chrome\/([\d.]+)/.exec(ua)[1]]
        : /Firefox\/([\d.]+)/.exec(ua) ? ['Firefox', /Firefox\/([\d.]+)/.exec(ua)[1]]
        : /Version\/([\d.]+).*Safari/.exec(ua) ? ['Safari', /Version\/([\d.]+)/.exec(ua)[1]] : ['Unknown', ''];
    const platform = /Android/.test(ua) ? 'Android' : /iPhone|iPad|iPod/.test(ua) ? 'iOS' : /Windows/.test(ua) ? 'Windows'
        : /Mac OS X/.test(ua) ? 'MacOS' : /Linux/.test(ua) ? 'Linux' : 'Unknown';
    return { browser: browser[0], browserVersion: browser[1], platform };
}

export class CallClient {
    #deviceManager;
    constructor(options) { this.options = options; }
    async getDeviceManager() { return this.#deviceManager ??= await DeviceManager.create(); }
    async createCallAgent(credential, options = {}) {
        const deviceManager = await this.getDeviceManager();
        const { token } = await credential.getToken();
        const claims = decodeToken(token);
        const mri = claims.skypeid ? (claims.skypeid.startsWith('8:') ? claims.skypeid : `8:${claims.skypeid}`) : undefined;
        const agent = new CallAgent(deviceManager, credential, options.displayName ?? '', mri);
        await agent.connect(token);
        return agent;
    }
    async getEnvironmentInfo() {
        const environment = browserInfo();
        const isSupportedPlatform = environment.platform !== 'Unknown';
        const isSupportedBrowser = ['Chrome', 'Edge', 'Firefox', 'Safari'].includes(environment.browser);
        const isSupportedBrowserVersion = isSupportedBrowser && !!navigator.mediaDevices?.getUserMedia && typeof RTCPeerConnection === 'function';
        return { environment, isSupportedPlatform, isSupportedBrowser, isSupportedBrowserVersion, isSupportedEnvironment: isSupportedPlatform && isSupportedBrowserVersion };
    }
}

class DeviceManager extends Emitter {
    cameras = []; microphones = []; speakers = []; selectedMicrophone; selectedSpeaker;
    get isSpeakerSelectionAvailable() { return 'setSinkId' in HTMLMediaElement.prototype; }
    static async create() {
        const manager = new DeviceManager();
        await manager.#refresh(false);
        navigator.mediaDevices?.addEventListener('devicechange', () => manager.#refresh(true));
        return manager;
    }
    async #refresh(raise) {
        const devices = navigator.mediaDevices ? await navigator.mediaDevices.enumerateDevices() : [];
        const update = (list, kind, make) => {
            const found = devices.filter(d => d.kind === kind).map((d, i) => list.find(x => d.deviceId && x.deviceId === d.deviceId && x.name === (d.label || x.name)) ?? make(d, i));
            const added = found.filter(d => !list.includes(d)), removed = list.filter(d => !found.includes(d));
            list.splice(0, list.length, ...found);
            return { added, removed };
        };
        const video = update(this.cameras, 'videoinput', (d, i) => ({ id: `camera:${d.deviceId}`, deviceId: d.deviceId, name: d.label || `Camera ${i + 1}`, deviceType: 'UsbCamera' }));
        const mics = update(this.microphones, 'audioinput', (d, i) => ({ id: `microphone:${d.deviceId}`, deviceId: d.deviceId, name: d.label || `Microphone ${i + 1}`, deviceType: 'Microphone', isSystemDefault: d.deviceId === 'default' }));
        const spk = update(this.speakers, 'audiooutput', (d, i) => ({ id: `speaker:${d.deviceId}`, deviceId: d.deviceId, name: d.label || `Speaker ${i + 1}`, deviceType: 'Speaker', isSystemDefault: d.deviceId === 'default' }));
        const micChanged = !this.microphones.includes(this.selectedMicrophone);
        const spkChanged = !this.speakers.includes(this.selectedSpeaker);
        if (micChanged) this.selectedMicrophone = this.microphones.find(d => d.isSystemDefault) ?? this.microphones[0];
        if (spkChanged) this.selectedSpeaker = this.speakers.find(d => d.isSystemDefault) ?? this.speakers[0];
        if (!raise) return;
        if (video.added.length || video.removed.length) this.emit('videoDevicesUpdated', video);
        const audio = { added: [...mics.added, ...spk.added], removed: [...mics.removed, ...spk.removed] };
        if (audio.added.length || audio.removed.length) this.emit('audioDevicesUpdated', audio);
        if (micChanged) this.emit('selectedMicrophoneChanged');
        if (spkChanged) this.emit('selectedSpeakerChanged');
    }
    async getCameras() { return [...this.cameras]; }
    async getMicrophones() { return [...this.microphones]; }
    async getSpeakers() { return [...this.speakers]; }
    async selectMicrophone(device) {
        const found = this.microphones.find(d => d.id === device?.id);
        if (!found) throw new Error('Microphone not found');
        if (found !== this.selectedMicrophone) { this.selectedMicrophone = found; this.emit('selectedMicrophoneChanged'); }
    }
    async selectSpeaker(device) {
        const found = this.speakers.find(d => d.id === device?.id);
        if (!found) throw new Error('Speaker not found');
        if (found !== this.selectedSpeaker) {
            this.selectedSpeaker = found;
            document.querySelectorAll('video, audio').forEach(el => el.setSinkId?.(found.deviceId).catch(() => { }));
            this.emit('selectedSpeakerChanged');
        }
    }
    async askDevicePermission({ audio, video }) {
        const result = { audio: false, video: false };
        for (const kind of ['audio', 'video'].filter(k => k === 'audio' ? audio : video)) {
            try { (await navigator.mediaDevices.getUserMedia({ [kind]: true })).getTracks().forEach(t => t.stop()); result[kind] = true; }
            catch (e) { log('warning', `${kind} permission`, e); }
        }
        await this.#refresh(true);
        return result;
    }
}

async function cameraStream(device, constraints = {}) {
    return navigator.mediaDevices.getUserMedia({ video: { ...(device.deviceId ? { deviceId: { exact: device.deviceId } } : {}), ...constraints } });
}

export class LocalVideoStream extends Emitter {
    #source; #mediaStream; #ownsMedia; #constraints = {};
    constructor(source, mediaStreamType) {
        super();
        if (source instanceof MediaStream) {
            this.#mediaStream = source;
            this.mediaStreamType = mediaStreamType ?? 'RawMedia';
            this.#source = { id: `${this.mediaStreamType === 'ScreenSharing' ? 'screen' : 'raw'}:${source.id}`, name: this.mediaStreamType === 'ScreenSharing' ? 'Screen' : 'Raw media', deviceType: 'Unknown' };
        } else {
            this.#source = source;
            this.mediaStreamType = 'Video';
            this.#ownsMedia = true;
        }
    }
    get source() { return this.#source; }
    async getMediaStream() {
        if (!this.#mediaStream && this.#ownsMedia) this.#mediaStream = await cameraStream(this.#source, this.#constraints);
        return this.#mediaStream;
    }
    async applyConstraints(constraints) {
        this.#constraints = constraints;
        await Promise.all((this.#mediaStream?.getVideoTracks() ?? []).map(t => t.applyConstraints(constraints).catch(() => { })));
    }
    disposeRawStream() {
        if (this.#ownsMedia && this.#mediaStream) { this.#mediaStream.getTracks().forEach(t => t.stop()); this.#mediaStream = undefined; }
    }
    async switchSource(source) {
        if (this.mediaStreamType !== 'Video') throw new Error('Only camera streams can switch source');
        this.disposeRawStream();
        this.#source = source;
        this.emit('videoSourceChanged');
    }
    dispose() { this.disposeRawStream(); }
}

export class LocalAudioStream extends Emitter {
    #source; #mediaStream;
    constructor(source) { super(); this.#source = source; this.mediaStreamType = 'Audio'; }
    get source() { return this.#source; }
    async getMediaStream() {
        return this.#mediaStream ??= await navigator.mediaDevices.getUserMedia({ audio: this.#source?.deviceId ? { deviceId: { exact: this.#source.deviceId } } : true });
    }
    async switchSource(source) {
        this.dispose();
        this.#source = source;
        this.emit('audioSourceChanged');
    }
    dispose() { this.#mediaStream?.getTracks().forEach(t => t.stop()); this.#mediaStream = undefined; }
}

// The mixed incoming audio of a call: the audio of every remote participant.
class RemoteAudioStream {
    #context; #destination;
    mediaStreamType = 'Audio';
    #mix() { if (!this.#context) { this.#context = new AudioContext(); this.#destination = this.#context.createMediaStreamDestination(); } }
    add(track) { this.#mix(); this.#context.createMediaStreamSource(new MediaStream([track])).connect(this.#destination); }
    async getMediaStream() { this.#mix(); return this.#destination.stream; }
    dispose() { this.#context?.close(); }
}

// A WebRTC connection to one remote participant: an audio, a camera and a screen-sharing transceiver, in that order on both sides.
class Peer {
    pc = new RTCPeerConnection(); audio = document.createElement('audio'); #queue = Promise.resolve();
    constructor(call, rawId) {
        this.pc.onicecandidate = e => e.candidate && call.sendToConversation({ type: 'ice', to: [rawId], candidate: e.candidate.toJSON() });
        document.body.append(this.audio);
    }
    get ready() { return this.pc.getTransceivers().length === 3; }
    run(step) { return this.#queue = this.#queue.then(step).catch(e => log('warning', 'peer connection', e)); }
    track(index) { return this.pc.getTransceivers()[index]?.receiver.track; }
    close() { this.pc.close(); this.audio.srcObject = null; this.audio.remove(); }
}

class RemoteVideoStream extends Emitter {
    #participant;
    isAvailable = false;
    constructor(participant, id, mediaStreamType) { super(); this.#participant = participant; this.id = id; this.mediaStreamType = mediaStreamType; }
    setAvailable(value) { if (value !== this.isAvailable) { this.isAvailable = value; this.emit('isAvailableChanged'); } }
    async getMediaStream() { const track = this.#participant.track(this.id); return new MediaStream(track ? [track] : []); }
}

class RemoteParticipant extends Emitter {
    #call; #peer; #sends = {};
    isMuted = false; isSpeaking = false; displayName = ''; callEndReason;
    constructor(call, identifier, state) {
        super();
        this.#call = call; this.identifier = identifier; this.state = state;
        this.videoStreams = [new RemoteVideoStream(this, 1, 'Video'), new RemoteVideoStream(this, 2, 'ScreenSharing')];
    }
    get rawId() { return getIdentifierRawId(this.identifier); }
    setState(state) { if (state !== this.state) { this.state = state; this.emit('stateChanged'); } }
    attach(peer) { this.#peer = peer; this.#show(); }
    track(index) { return this.#peer?.track(index); }
    #show() { this.videoStreams.forEach((s, i) => s.setAvailable(!!this.#peer && !!this.#sends[i ? 'screen' : 'video'])); }
    update({ displayName, isMuted, isSpeaking, video, screen }) {
        if (displayName !== undefined && displayName !== this.displayName) { this.displayName = displayName; this.emit('displayNameChanged'); }
        if (isMuted !== undefined && isMuted !== this.isMuted) { this.isMuted = isMuted; this.emit('isMutedChanged'); }
        if (isSpeaking !== undefined && isSpeaking !== this.isSpeaking) { this.isSpeaking = isSpeaking; this.emit('isSpeakingChanged'); }
        this.#sends = { video: video ?? this.#sends.video, screen: screen ?? this.#sends.screen };
        this.#show();
    }
    async mute() { this.#call.sendToConversation({ type: 'muteRequest', to: [this.rawId] }); }
}

class CallAgent extends Emitter {
    calls = []; #incoming = new Map(); #socket;
    constructor(deviceManager, credential, displayName, mri) {
        super();
        this.deviceManager = deviceManager; this.credential = credential; this.displayName = displayName; this.mri = mri;
        this.endpoint = uuid();
    }
    async connect(token) { this.#socket = await connectSignalling(token, msg => this.#onMessage(msg)); }
    post(msg) { log('verbose', 'send', msg.type, msg); if (this.#socket?.readyState === WebSocket.OPEN) this.#socket.send(JSON.stringify(msg)); }
    async getUserMri() { return this.mri; }
    #onMessage(msg) {
        if (msg.endpoint === this.endpoint) return;
        if (msg.type === 'invite' && msg.to?.includes(this.mri) && !this.calls.some(c => c.conversationId === msg.conversationId)) {
            const incomingCall = new IncomingCall(this, msg);
            this.#incoming.set(msg.conversationId, incomingCall);
            this.emit('incomingCall', { incomingCall });
        } else if ((msg.type === 'cancel' || (msg.type === 'join' && msg.from === this.mri)) && this.#incoming.has(msg.conversationId)) {
            this.#incoming.get(msg.conversationId).end(msg.type === 'cancel' ? 487 : 0, msg.type === 'cancel' ? 0 : 10003);
        }
        this.calls.forEach(c => c.onMessage(msg));
    }
    forgetIncoming(conversationId) { this.#incoming.delete(conversationId); }
    #open(call) {
        this.calls.push(call);
        call.on('stateChanged', () => { if (call.state === 'Disconnected') this.calls = this.calls.filter(c => c !== call); });
        return call;
    }
    startCall(participants, options = {}) {
        const conversationId = uuid();
        const call = new Call(this, { id: conversationId, conversationId, direction: 'Outgoing', scenario: participants.length > 1 ? 'Multiparty' : 'P2P', options });
        this.#open(call);
        call.invite(participants.map(getIdentifierRawId));
        return call;
    }
    join(locator, options = {}) {
        const conversationId = locator.groupId ?? locator.roomId ?? locator.meetingLink ?? locator.meetingId;
        if (!conversationId) throw new Error('Invalid locator');
        const call = new Call(this, { conversationId, direction: 'Outgoing', scenario: 'Multiparty', groupId: locator.groupId, roomId: locator.roomId, options });
        this.#open(call);
        call.announce();
        return call;
    }
    accept(incomingCall, options) {
        const call = new Call(this, { id: incomingCall.id, conversationId: incomingCall.conversationId, serverCallId: incomingCall.serverCallId, direction: 'Incoming', scenario: incomingCall.scenario, options });
        this.#open(call);
        call.addParticipant(createIdentifierFromRawId(incomingCall.callerMri), true);
        call.announce();
        return call;
    }
    async handlePushNotification({ incomingCallContext }) {
        let context;
        try { context = JSON.parse(atob(incomingCallContext)); } catch { throw new Error('Invalid incoming call context'); }
        if (this.calls.some(c => c.conversationId === context.conversationId) || this.#incoming.has(context.conversationId)) return;
        throw new Error('Missed call');
    }
    async dispose() {
        for (const call of [...this.calls]) await call.hangUp();
        this.#incoming.forEach(c => c.reject());
        this.#socket?.close();
    }
}

class IncomingCall extends Emitter {
    #agent; #ended = false;
    constructor(agent, invite) {
        super();
        this.#agent = agent;
        this.id = invite.conversationId; this.conversationId = invite.conversationId; this.callerMri = invite.from; this.serverCallId = invite.serverCallId;
        this.scenario = invite.participants.length > 2 ? 'Multiparty' : 'P2P';
        this.callerInfo = { identifier: createIdentifierFromRawId(invite.from), displayName: invite.displayName };
        this.callEndReason = undefined;
    }
    async accept(options) {
        if (this.#ended) throw new Error('The incoming call has ended');
        this.#ended = true;
        this.#agent.forgetIncoming(this.conversationId);
        return this.#agent.accept(this, options);
    }
    async reject() {
        if (this.#ended) return;
        this.#agent.post({ type: 'reject', conversationId: this.conversationId, from: this.#agent.mri, endpoint: this.#agent.endpoint, to: [this.callerMri] });
        this.end(603, 0);
    }
    end(code, subCode) {
        if (this.#ended && code !== 603) return;
        this.#ended = true;
        this.#agent.forgetIncoming(this.conversationId);
        this.callEndReason = { code, subCode };
        this.emit('callEnded', { callEndReason: this.callEndReason });
    }
}

class Call extends Emitter {
    #agent; #features = new Map(); #timers = new Set(); #speaking; #peers = new Map();
    state = 'None'; isMuted = false; isIncomingAudioMuted = false; isScreenSharingOn = false;
    remoteParticipants = []; localVideoStreams = []; localAudioStreams = []; remoteAudioStreams = [new RemoteAudioStream()];
    localScreenSharingStream; callEndReason;
    // A placed call and the incoming call it rings as, once accepted, have one id: that of the invitation.
    constructor(agent, { id, conversationId, serverCallId, direction, scenario, groupId, roomId, options }) {
        super();
        this.#agent = agent;
        this.id = id ?? uuid(); this.conversationId = conversationId; this.serverCallId = serverCallId ?? uuid(); this.direction = direction;
        const call = this;
        this.info = { groupId, roomId, callScenario: scenario, getServerCallId: async () => call.serverCallId };
        this.mediaConstraintsManager = { currentVideoConstraints: options.videoOptions?.videoConstraints ?? undefined };
        this.isMuted = !!options.audioOptions?.muted;
        this.localAudioStreams = [new LocalAudioStream(agent.deviceManager.selectedMicrophone)];
        this.localVideoStreams = [...(options.videoOptions?.localVideoStreams ?? [])];
        this.#onMicChanged = () => this.localAudioStreams[0].switchSource(agent.deviceManager.selectedMicrophone).then(() => { this.#applyMute(); this.#updateSenders(); });
        agent.deviceManager.on('selectedMicrophoneChanged', this.#onMicChanged);
        this.#setState('Connecting');
        this.#later(() => { if (this.state === 'Connecting') { this.#setState('Connected'); this.#startSpeakingDetection(); } }, 800);
        this.#applyMute();
    }
    #onMicChanged;
    #onCameraChanged = () => this.#updateSenders();
    get displayName() { return this.#agent.displayName; }
    get totalParticipantCount() { return 1 + this.remoteParticipants.length; }
    get me() { return this.#agent.mri; }
    #later(fn, ms) { const t = setTimeout(() => { this.#timers.delete(t); fn(); }, ms); this.#timers.add(t); }
    #setState(state) { if (state !== this.state) { this.state = state; log('info', 'call', this.id, state); this.emit('stateChanged'); } }
    #isActive() { return !['Disconnecting', 'Disconnected'].includes(this.state); }
    sendToConversation(msg) {
        this.#agent.post({ ...msg, conversationId: this.conversationId, serverCallId: this.serverCallId, from: this.me, endpoint: this.#agent.endpoint, displayName: this.#agent.displayName });
    }
    #localState() {
        return { isMuted: this.isMuted, isSpeaking: !!this.#speaking?.speaking, video: this.localVideoStreams.some(s => s !== this.localScreenSharingStream), screen: this.isScreenSharingOn };
    }
    #publishState() { if (this.#isActive()) this.sendToConversation({ type: 'state', ...this.#localState() }); }
    invite(mris) {
        const participants = mris.map(mri => this.addParticipant(createIdentifierFromRawId(mri), false));
        this.sendToConversation({ type: 'invite', to: mris, participants: [this.me, ...mris] });
        participants.forEach(p => {
            this.#later(() => p.state === 'Connecting' && p.setState('Ringing'), 300);
            this.#later(() => { if (['Connecting', 'Ringing'].includes(p.state)) this.#removeParticipant(p, 480); }, 45000);
        });
    }
    announce() { this.sendToConversation({ type: 'join', ...this.#localState() }); }
    addParticipant(identifier, connected = false) {
        const rawId = getIdentifierRawId(identifier);
        let participant = this.remoteParticipants.find(p => p.rawId === rawId);
        if (!participant) {
            participant = new RemoteParticipant(this, createIdentifierFromRawId(rawId), connected ? 'Connected' : 'Connecting');
            this.remoteParticipants = [...this.remoteParticipants, participant];
            this.emit('remoteParticipantsUpdated', { added: [participant], removed: [] });
            this.#participantsChanged();
            if (!connected && this.#isActive()) {
                this.sendToConversation({ type: 'invite', to: [rawId], participants: [this.me, ...this.remoteParticipants.map(p => p.rawId)] });
                this.#later(() => participant.state === 'Connecting' && participant.setState('Ringing'), 300);
            }
        }
        return participant;
    }
    #removeParticipant(participant, code) {
        if (!this.remoteParticipants.includes(participant)) return;
        participant.callEndReason = { code, subCode: 0 };
        participant.setState('Disconnected');
        this.remoteParticipants = this.remoteParticipants.filter(p => p !== participant);
        this.emit('remoteParticipantsUpdated', { added: [], removed: [participant] });
        this.#participantsChanged();
        this.#features.get(Features.Spotlight)?.drop(participant.rawId);
        this.#closePeer(participant.rawId);
        if (this.info.callScenario === 'P2P' && this.remoteParticipants.length === 0) this.hangUp();
    }
    #participantsChanged() {
        if (this.remoteParticipants.length > 1) this.info.callScenario = 'Multiparty';
        this.emit('totalParticipantCountChanged');
    }
    onMessage(msg) {
        if (msg.conversationId !== this.conversationId || !this.#isActive()) return;
        if (msg.to && !msg.to.includes(this.me)) return;
        const participant = this.remoteParticipants.find(p => p.rawId === msg.from);
        switch (msg.type) {
            case 'join':
            case 'present': {
                const p = participant ?? this.addParticipant(createIdentifierFromRawId(msg.from), true);
                p.setState('Connected');
                p.update(msg);
                if (msg.type === 'present') this.serverCallId = msg.serverCallId;
                if (msg.type === 'join') { this.sendToConversation({ type: 'present', to: [msg.from], ...this.#localState() }); this.#offer(msg.from); }
                break;
            }
            case 'offer': case 'answer': case 'ice': this.#onSignal(msg); break;
            case 'state': participant?.update(msg); this.#features.get(Features.DominantSpeakers)?.speaking(msg.from, msg.isSpeaking); break;
            case 'reject': if (participant) this.#removeParticipant(participant, 603); break;
            case 'leave': if (participant) this.#removeParticipant(participant, 0); this.#features.get(Features.DataChannel)?.senderLeft(msg.from); break;
            case 'muteRequest': if (!this.isMuted) { this.mute(); this.emit('mutedByOthers'); } break;
            default: this.#features.forEach(f => f.onMessage?.(msg));
        }
    }
    #peer(rawId) {
        if (!this.#peers.has(rawId)) this.#peers.set(rawId, new Peer(this, rawId));
        return this.#peers.get(rawId);
    }
    #closePeer(rawId) { this.#peers.get(rawId)?.close(); this.#peers.delete(rawId); }
    // The member who was in the call offers the connection to the one who joins, who answers it.
    #offer(rawId) {
        this.#closePeer(rawId);
        const peer = this.#peer(rawId);
        peer.run(async () => {
            ['audio', 'video', 'video'].forEach(kind => peer.pc.addTransceiver(kind, { direction: 'sendrecv' }));
            await this.#connect(rawId, peer);
            await peer.pc.setLocalDescription();
            this.sendToConversation({ type: 'offer', to: [rawId], description: peer.pc.localDescription.toJSON() });
        });
    }
    #onSignal(msg) {
        if (msg.type === 'offer' && this.#peers.get(msg.from)?.pc.signalingState === 'have-local-offer') {
            if (this.me < msg.from) return;
            this.#closePeer(msg.from);
        }
        const peer = this.#peer(msg.from);
        peer.run(async () => {
            if (msg.type === 'ice') return peer.pc.addIceCandidate(msg.candidate);
            await peer.pc.setRemoteDescription(msg.description);
            if (msg.type !== 'offer') return;
            peer.pc.getTransceivers().forEach(t => t.direction = 'sendrecv');
            await this.#connect(msg.from, peer);
            await peer.pc.setLocalDescription();
            this.sendToConversation({ type: 'answer', to: [msg.from], description: peer.pc.localDescription.toJSON() });
        });
    }
    async #connect(rawId, peer) {
        await this.#sendTracks(peer);
        peer.audio.srcObject = new MediaStream([peer.track(0)]);
        peer.audio.muted = this.isIncomingAudioMuted;
        peer.audio.setSinkId?.(this.#agent.deviceManager.selectedSpeaker?.deviceId ?? '').catch(() => { });
        peer.audio.play().catch(e => log('warning', 'incoming audio', e));
        this.remoteAudioStreams[0].add(peer.track(0));
        this.remoteParticipants.find(p => p.rawId === rawId)?.attach(peer);
    }
    async #sendTracks(peer) {
        const track = async (stream, kind) => (await stream?.getMediaStream().catch(() => undefined))?.getTracks().find(t => t.kind === kind) ?? null;
        const tracks = [await track(this.localAudioStreams[0], 'audio'), await track(this.localVideoStreams.find(s => s !== this.localScreenSharingStream), 'video'),
            await track(this.localScreenSharingStream, 'video')];
        await Promise.all(peer.pc.getTransceivers().map((t, i) => t.sender.replaceTrack(tracks[i])));
        await this.#limitBitrate(peer);
    }
    // The chosen profile's bit rate limit, in bits per second, on the camera sender; none where the profile leaves it open.
    async #limitBitrate(peer) {
        const sender = peer.pc.getTransceivers()[1]?.sender, params = sender?.getParameters(), max = this.mediaConstraintsManager.currentVideoConstraints?.send?.bitrate?.max;
        if (!params?.encodings?.length) return;
        params.encodings.forEach(e => { if (max) e.maxBitrate = max; else delete e.maxBitrate; });
        await sender.setParameters(params);
    }
    senders(track) { return [...this.#peers.values()].flatMap(p => p.pc.getSenders().filter(s => s.track === track)); }
    #updateSenders() { this.#peers.forEach(peer => peer.run(() => peer.ready && this.#sendTracks(peer))); }
    #applyMute() {
        this.localAudioStreams[0].getMediaStream().then(ms => ms.getAudioTracks().forEach(t => t.enabled = !this.isMuted), e => {
            this.#feature(Features.UserFacingDiagnostics).media.raise('microphoneNotFunctioning', true);
            log('warning', 'microphone', e);
        });
    }
    async #startSpeakingDetection() {
        try {
            const ctx = new AudioContext(), analyser = ctx.createAnalyser();
            ctx.createMediaStreamSource(await this.localAudioStreams[0].getMediaStream()).connect(analyser);
            const data = new Uint8Array(analyser.fftSize);
            this.#speaking = { ctx, speaking: false };
            this.#speaking.timer = setInterval(() => {
                analyser.getByteTimeDomainData(data);
                const level = Math.sqrt(data.reduce((s, v) => s + (v - 128) ** 2, 0) / data.length) / 128;
                const speaking = !this.isMuted && level > 0.04;
                this.#speaking.level = level;
                if (speaking !== this.#speaking.speaking) { this.#speaking.speaking = speaking; this.#publishState(); }
            }, 250);
        } catch (e) { log('warning', 'speaking detection unavailable', e); }
    }
    get audioLevel() { return this.#speaking?.level ?? 0; }
    async mute() { if (!this.isMuted) { this.isMuted = true; this.#applyMute(); this.emit('isMutedChanged'); this.#publishState(); } }
    async unmute() { if (this.isMuted) { this.isMuted = false; this.#applyMute(); this.emit('isMutedChanged'); this.#publishState(); } }
    async muteAllRemoteParticipants() { this.sendToConversation({ type: 'muteRequest', to: this.remoteParticipants.map(p => p.rawId) }); }
    async muteIncomingAudio() { if (!this.isIncomingAudioMuted) { this.isIncomingAudioMuted = true; this.#peers.forEach(p => p.audio.muted = true); this.emit('isIncomingAudioMutedChanged'); } }
    async unmuteIncomingAudio() { if (this.isIncomingAudioMuted) { this.isIncomingAudioMuted = false; this.#peers.forEach(p => p.audio.muted = false); this.emit('isIncomingAudioMutedChanged'); } }
    async startVideo(localVideoStream) {
        if (this.localVideoStreams.includes(localVideoStream)) return;
        try { await localVideoStream.getMediaStream(); }
        catch (e) { this.#feature(Features.UserFacingDiagnostics).media.raise('cameraStartFailed', true); throw e; }
        const constraints = this.mediaConstraintsManager.currentVideoConstraints;
        if (constraints) await localVideoStream.applyConstraints?.(trackConstraints(constraints));
        this.localVideoStreams = [...this.localVideoStreams, localVideoStream];
        localVideoStream.on('videoSourceChanged', this.#onCameraChanged);
        this.emit('localVideoStreamsUpdated', { added: [localVideoStream], removed: [] });
        this.#updateSenders();
        this.#publishState();
    }
    async stopVideo(localVideoStream) {
        if (!this.localVideoStreams.includes(localVideoStream)) throw new Error('The stream is not in this call');
        this.localVideoStreams = this.localVideoStreams.filter(s => s !== localVideoStream);
        localVideoStream.off('videoSourceChanged', this.#onCameraChanged);
        this.emit('localVideoStreamsUpdated', { added: [], removed: [localVideoStream] });
        this.#updateSenders();
        this.#publishState();
    }
    async startScreenSharing(localVideoStream) {
        if (this.isScreenSharingOn) return;
        const stream = localVideoStream ?? new LocalVideoStream(await navigator.mediaDevices.getDisplayMedia({ video: true }), 'ScreenSharing');
        (await stream.getMediaStream()).getVideoTracks()[0]?.addEventListener('ended', () => this.stopScreenSharing());
        this.localScreenSharingStream = stream;
        this.isScreenSharingOn = true;
        this.localVideoStreams = [...this.localVideoStreams, stream];
        this.emit('localVideoStreamsUpdated', { added: [stream], removed: [] });
        this.emit('isScreenSharingOnChanged');
        this.#updateSenders();
        this.#publishState();
    }
    async stopScreenSharing() {
        const stream = this.localScreenSharingStream;
        if (!stream) return;
        this.localScreenSharingStream = undefined;
        this.isScreenSharingOn = false;
        if (stream.mediaStreamType === 'ScreenSharing') (await stream.getMediaStream()).getTracks().forEach(t => t.stop());
        this.localVideoStreams = this.localVideoStreams.filter(s => s !== stream);
        this.emit('localVideoStreamsUpdated', { added: [], removed: [stream] });
        this.emit('isScreenSharingOnChanged');
        this.#updateSenders();
        this.#publishState();
    }
    async setConstraints({ video }) {
        if (!video) return;
        this.mediaConstraintsManager.currentVideoConstraints = video;
        await Promise.all(this.localVideoStreams.map(s => s.applyConstraints?.(trackConstraints(video))));
        this.#peers.forEach(peer => peer.run(() => peer.ready && this.#limitBitrate(peer)));
    }
    async hangUp() {
        if (!this.#isActive()) return;
        this.#setState('Disconnecting');
        const unanswered = this.remoteParticipants.filter(p => p.state !== 'Connected').map(p => p.rawId);
        if (unanswered.length) this.sendToConversation({ type: 'cancel', to: unanswered });
        this.sendToConversation({ type: 'leave' });
        this.#cleanup();
        this.callEndReason = { code: 0, subCode: 0 };
        this.#setState('Disconnected');
    }
    #cleanup() {
        this.#timers.forEach(clearTimeout); this.#timers.clear();
        if (this.#speaking) { clearInterval(this.#speaking.timer); this.#speaking.ctx.close(); this.#speaking = undefined; }
        this.#agent.deviceManager.off('selectedMicrophoneChanged', this.#onMicChanged);
        this.localAudioStreams.forEach(s => s.dispose());
        if (this.localScreenSharingStream?.mediaStreamType === 'ScreenSharing') this.localScreenSharingStream.getMediaStream().then(ms => ms.getTracks().forEach(t => t.stop()));
        this.#features.forEach(f => f.dispose?.());
        this.#peers.forEach(p => p.close()); this.#peers.clear();
        this.remoteAudioStreams[0].dispose();
        this.remoteParticipants.forEach(p => p.setState('Disconnected'));
    }
    dispose() { if (this.#isActive()) this.hangUp(); }
    feature(name) { return this.#feature(name); }
    #feature(name) {
        if (!this.#features.has(name)) {
            const make = { Spotlight, DominantSpeakers, UserFacingDiagnostics, MediaStats, Captions, DataChannel, Recording }[name];
            if (!make) throw new Error(`Unknown feature ${name}`);
            this.#features.set(name, new make(this));
        }
        return this.#features.get(name);
    }
}

const trackConstraints = ({ send }) => ({
    ...(send?.frameHeight?.max ? { height: { max: send.frameHeight.max } } : {}),
    ...(send?.frameRate?.max ? { frameRate: { max: send.frameRate.max } } : {})
});

class Spotlight extends Emitter {
    #call; #list = [];
    maxParticipantsToSpotlight = 7;
    constructor(call) { super(); this.#call = call; }
    getSpotlightedParticipants() { return [...this.#list]; }
    #apply(add, remove) {
        const removed = this.#list.filter(s => remove.includes(getIdentifierRawId(s.identifier)));
        this.#list = this.#list.filter(s => !removed.includes(s));
        const added = add.filter(id => !this.#list.some(s => getIdentifierRawId(s.identifier) === id))
            .slice(0, this.maxParticipantsToSpotlight - this.#list.length)
            .map((id, i) => ({ identifier: createIdentifierFromRawId(id), order: this.#list.length + i + 1 }));
        this.#list = [...this.#list, ...added];
        if (added.length || removed.length) this.emit('spotlightChanged', { added, removed });
    }
    #change(add, remove) { this.#apply(add, remove); this.#call.sendToConversation({ type: 'spotlight', add, remove }); }
    async startSpotlight(identifiers) { this.#change((identifiers ?? [{ rawId: this.#call.me }]).map(getIdentifierRawId), []); }
    async stopSpotlight(identifiers) { this.#change([], (identifiers ?? [{ rawId: this.#call.me }]).map(getIdentifierRawId)); }
    async stopAllSpotlight() { this.#change([], this.#list.map(s => getIdentifierRawId(s.identifier))); }
    drop(rawId) { this.#apply([], [rawId]); }
    onMessage(msg) { if (msg.type === 'spotlight') this.#apply(msg.add, msg.remove); }
    dispose() { }
}

class DominantSpeakers extends Emitter {
    dominantSpeakers = { speakersList: [], timestamp: new Date() };
    constructor(call) { super(); }
    speaking(rawId, isSpeaking) {
        if (!isSpeaking || getIdentifierRawId(this.dominantSpeakers.speakersList[0] ?? {}) === rawId) return;
        const others = this.dominantSpeakers.speakersList.filter(i => getIdentifierRawId(i) !== rawId);
        this.dominantSpeakers = { speakersList: [createIdentifierFromRawId(rawId), ...others], timestamp: new Date() };
        this.emit('dominantSpeakersChanged');
    }
    dispose() { }
}

class MediaDiagnostics extends Emitter {
    #latest = {};
    raise(diagnostic, value) {
        if (this.#latest[diagnostic] === value) return;
        this.#latest[diagnostic] = value;
        this.emit('diagnosticChanged', { diagnostic, value, valueType: 'DiagnosticFlag', mediaType: diagnostic.startsWith('camera') ? 'Video' : 'Audio' });
    }
    getLatest() { return { ...this.#latest }; }
}

class UserFacingDiagnostics {
    media = new MediaDiagnostics();
    constructor(call) { }
}

class MediaStats {
    #call;
    constructor(call) { this.#call = call; }
    createCollector(options = {}) { return new MediaStatsCollector(this.#call, options); }
    dispose() { }
}

class MediaStatsCollector extends Emitter {
    #timer; #bytesSent = new WeakMap();
    constructor(call, { aggregationInterval = 10 } = {}) {
        super();
        this.#timer = setInterval(async () => {
            if (call.state !== 'Connected') return;
            const video = [], screen = [];
            for (const stream of call.localVideoStreams) {
                const track = (await stream.getMediaStream().catch(() => undefined))?.getVideoTracks()[0];
                if (!track) continue;
                const s = track.getSettings();
                const w = Math.round(s.width ?? 0), h = Math.round(s.height ?? 0), fps = s.frameRate ?? 0;
                // Bits per second over the last interval, from each peer's outbound RTP statistics of this track: the highest.
                const rates = await Promise.all(call.senders(track).map(async sender => {
                    let bytes = 0;
                    (await sender.getStats()).forEach(r => { if (r.type === 'outbound-rtp') bytes += r.bytesSent ?? 0; });
                    const before = this.#bytesSent.get(sender);
                    this.#bytesSent.set(sender, bytes);
                    return before === undefined ? undefined : Math.round(Math.max(0, bytes - before) * 8 / aggregationInterval);
                }));
                const bitrate = rates.filter(r => r !== undefined);
                (stream.mediaStreamType === 'ScreenSharing' ? screen : video).push({
                    id: track.id, codecName: '', transportId: '', frameWidthInput: w, frameHeightInput: h, frameRateInput: fps,
                    frameWidthSent: w, frameHeightSent: h, frameRateSent: fps, ...(bitrate.length ? { bitrate: Math.max(...bitrate) } : {})
                });
            }
            const audioTrack = (await call.localAudioStreams[0]?.getMediaStream().catch(() => undefined))?.getAudioTracks()[0];
            const audio = audioTrack ? [{ id: audioTrack.id, codecName: '', transportId: '', audioInputLevel: Math.round(call.audioLevel * 32767) }] : [];
            this.emit('sampleReported', {
                audio: { send: audio, receive: [] }, video: { send: video, receive: [] },
                screenShare: { send: screen, receive: [] }, transports: []
            });
        }, aggregationInterval * 1000);
    }
    dispose() { clearInterval(this.#timer); }
}

const SpeechRecognitionClass = globalThis.SpeechRecognition ?? globalThis.webkitSpeechRecognition;

class Captions extends Emitter {
    #call; #recognition; #active = false;
    kind = 'Captions';
    supportedSpokenLanguages = ['en-us', 'en-gb', 'de-de', 'es-es', 'fr-fr', 'it-it', 'ja-jp', 'nl-nl', 'pt-br', 'zh-cn'];
    supportedCaptionLanguages = ['en', 'de', 'es', 'fr', 'it', 'ja', 'nl', 'pt', 'zh-Hans'];
    activeSpokenLanguage = 'en-us'; activeCaptionLanguage = 'en';
    constructor(call) { super(); this.#call = call; this.captions = this; }
    get isCaptionsFeatureActive() { return this.#active; }
    async startCaptions(options = {}) {
        if (options.spokenLanguage) await this.setSpokenLanguage(options.spokenLanguage);
        if (this.#active) return;
        this.#active = true;
        this.#listen();
        this.emit('CaptionsActiveChanged');
    }
    async stopCaptions() {
        if (!this.#active) return;
        this.#active = false;
        this.#recognition?.abort();
        this.#recognition = undefined;
        this.emit('CaptionsActiveChanged');
    }
    async setSpokenLanguage(language) {
        if (language === this.activeSpokenLanguage) return;
        this.activeSpokenLanguage = language;
        this.#recognition?.abort();
        this.emit('SpokenLanguageChanged');
    }
    async setCaptionLanguage(language) {
        if (language === this.activeCaptionLanguage) return;
        this.activeCaptionLanguage = language;
        this.emit('CaptionLanguageChanged');
    }
    #listen() {
        if (!SpeechRecognitionClass || !this.#active) return;
        const recognition = this.#recognition = new SpeechRecognitionClass();
        recognition.lang = this.activeSpokenLanguage;
        recognition.continuous = true;
        recognition.interimResults = true;
        recognition.onresult = e => {
            const result = e.results[e.results.length - 1];
            if (this.#call.isMuted) return;
            const caption = {
                spokenLanguage: this.activeSpokenLanguage, spokenText: result[0].transcript,
                captionLanguage: this.activeSpokenLanguage, captionText: result[0].transcript,
                resultType: result.isFinal ? 'Final' : 'Partial', timestamp: new Date()
            };
            this.#deliver(this.#call.me, this.#call.displayName, caption);
            this.#call.sendToConversation({ type: 'caption', caption });
        };
        recognition.onerror = e => log('warning', 'captions recognition', e.error);
        recognition.onend = () => { if (this.#active && this.#recognition === recognition) this.#listen(); };
        recognition.start();
    }
    #deliver(rawId, displayName, caption) {
        if (this.#active) this.emit('CaptionsReceived', { speaker: { identifier: createIdentifierFromRawId(rawId), displayName }, ...caption, timestamp: new Date(caption.timestamp) });
    }
    onMessage(msg) { if (msg.type === 'caption') this.#deliver(msg.from, msg.displayName, msg.caption); }
    dispose() { this.#active = false; this.#recognition?.abort(); this.#recognition = undefined; }
}

class DataChannelReceiver extends Emitter {
    #queue = [];
    constructor(channelId, senderParticipantIdentifier) { super(); this.channelId = channelId; this.senderParticipantIdentifier = senderParticipantIdentifier; }
    push(message) { this.#queue.push(message); this.emit('messageReady'); }
    readMessage() { return this.#queue.shift(); }
    close() { this.emit('close'); }
}

class DataChannelSender {
    #call; #recipients; #sequence = 0; #closed = false;
    maxMessageSize = 16384;
    constructor(call, channelId) { this.#call = call; this.channelId = channelId; }
    async sendMessage(data) {
        if (this.#closed) throw new Error('The sender is closed');
        if (data.byteLength > this.maxMessageSize) throw new Error('The message is too large');
        this.#call.sendToConversation({ type: 'data', channelId: this.channelId, data: Array.from(data), sequenceNumber: ++this.#sequence, ...(this.#recipients?.length ? { to: this.#recipients } : {}) });
    }
    setParticipants(identifiers) { this.#recipients = (identifiers ?? []).map(getIdentifierRawId); }
    close() { this.#closed = true; }
}

class DataChannel extends Emitter {
    #call; #receivers = new Map();
    constructor(call) { super(); this.#call = call; }
    createDataChannelSender({ channelId }) { return new DataChannelSender(this.#call, channelId); }
    onMessage(msg) {
        if (msg.type !== 'data') return;
        const key = `${msg.from}|${msg.channelId}`;
        let receiver = this.#receivers.get(key);
        if (!receiver) {
            receiver = new DataChannelReceiver(msg.channelId, createIdentifierFromRawId(msg.from));
            this.#receivers.set(key, receiver);
            this.emit('dataChannelReceiverCreated', receiver);
        }
        receiver.push({ sequenceNumber: msg.sequenceNumber, data: new Uint8Array(msg.data) });
    }
    senderLeft(rawId) {
        for (const [key, receiver] of this.#receivers) if (key.startsWith(`${rawId}|`)) { this.#receivers.delete(key); receiver.close(); }
    }
    dispose() { this.#receivers.forEach(r => r.close()); this.#receivers.clear(); }
}

// Server-side recordings are started through the recording service, which reports none to this browser.
class Recording extends Emitter {
    isRecordingActive = false;
    recordings = [];
    constructor(call) { super(); }
    dispose() { }
}

const objectFit = { Crop: 'cover', Fit: 'contain', Stretch: 'fill' };

class VideoStreamRendererView {
    #video;
    constructor(target, video, { isMirrored = false, scalingMode = 'Crop' }) {
        this.target = target; this.#video = video;
        this.isMirrored = isMirrored;
        video.style.transform = isMirrored ? 'scaleX(-1)' : '';
        this.updateScalingMode(scalingMode);
    }
    get video() { return this.#video; }
    async updateScalingMode(scalingMode) { this.scalingMode = scalingMode; this.#video.style.objectFit = objectFit[scalingMode] ?? 'cover'; }
    dispose() { this.#video.srcObject = null; this.target.remove(); this.disposed = true; }
}

export class VideoStreamRenderer {
    #stream; #views = [];
    constructor(stream) { this.#stream = stream; }
    async createView(options = {}) {
        if (this.#stream.isAvailable === false) throw new Error('The remote video stream is not available');
        const target = document.createElement('div');
        target.style.width = '100%'; target.style.height = '100%';
        const video = document.createElement('video');
        video.autoplay = true; video.playsInline = true; video.muted = true;
        video.style.width = '100%'; video.style.height = '100%';
        let view;
        // A camera stream that switches source shows the new camera in its views; a disposed view stops following it.
        const show = async () => {
            if (view?.disposed) this.#stream.off('videoSourceChanged', show);
            else video.srcObject = await this.#stream.getMediaStream();
        };
        await show();
        this.#stream.on?.('videoSourceChanged', show);
        target.appendChild(video);
        view = new VideoStreamRendererView(target, video, options);
        this.#views.push(view);
        return view;
    }
    dispose() { this.#views.forEach(v => v.disposed || v.dispose()); this.#views = []; }
}
