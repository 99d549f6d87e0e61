// Plays app sounds; audio is unlocked on the first user gesture, as browsers require.
const audio = new Audio();
const callbacks = new Map();
let isInitialized = false;

function notify(attribute) {
    for (const cb of callbacks.get(attribute) ?? []) {
        cb.dotNetRef.invokeMethodAsync(cb.method);
    }
}

function setInitialized(value) {
    if (isInitialized !== value) {
        isInitialized = value;
        notify('isInitializedChanged');
    }
}

export function addCallback(attribute, dotNetRef, method) {
    const cb = { dotNetRef, method };
    if (!callbacks.has(attribute)) callbacks.set(attribute, new Set());
    callbacks.get(attribute).add(cb);
    return { dispose: () => callbacks.get(attribute)?.delete(cb) };
}

export function initialize() {
    if (isInitialized) return;
    const unlock = async () => {
        try {
            const ctx = new (window.AudioContext || window.webkitAudioContext)();
            await ctx.resume();
            await ctx.close();
            audio.muted = true;
            await audio.play().catch(() => { });
            audio.pause();
            audio.muted = false;
        } finally {
            ['pointerdown', 'keydown', 'touchend'].forEach(e => document.removeEventListener(e, unlock, true));
            setInitialized(true);
        }
    };
    ['pointerdown', 'keydown', 'touchend'].forEach(e => document.addEventListener(e, unlock, true));
}

export function getIsInitialized() {
    return isInitialized;
}

export async function playAudio(src, loop) {
    audio.pause();
    audio.src = src;
    audio.loop = !!loop;
    audio.currentTime = 0;
    await audio.play();
}

export function stopAudio() {
    audio.pause();
    audio.loop = false;
    audio.currentTime = 0;
}
