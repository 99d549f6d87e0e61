// Web push for the app: notification permission, service worker registration, push subscription and notification hand-off to .NET.
const supported = () => 'Notification' in window && 'serviceWorker' in navigator && 'PushManager' in window;

function urlBase64ToUint8Array(base64String) {
    const padding = '='.repeat((4 - base64String.length % 4) % 4);
    const base64 = (base64String + padding).replace(/-/g, '+').replace(/_/g, '/');
    const raw = atob(base64);
    return Uint8Array.from(raw, c => c.charCodeAt(0));
}

async function registration() {
    return await navigator.serviceWorker.getRegistration() ?? await navigator.serviceWorker.ready;
}

async function postToWorker(message) {
    if (!supported()) return;
    const reg = await navigator.serviceWorker.getRegistration();
    const worker = navigator.serviceWorker.controller ?? reg?.active;
    worker?.postMessage(message);
}

export function getNotificationPermission() {
    return supported() ? Notification.permission : null;
}

export async function requestNotificationPermission() {
    return supported() ? await Notification.requestPermission() : null;
}

export async function tryToRegisterServiceWorker(fileName) {
    if (!supported()) return false;
    try {
        await navigator.serviceWorker.register(fileName, { scope: './' });
        await navigator.serviceWorker.ready;
        return true;
    } catch (e) {
        console.warn('Service worker registration failed', e);
        return false;
    }
}

export function initializePushNotificationResultCallbackHandler(dotNetRef, methodName) {
    navigator.serviceWorker.addEventListener('message', event => {
        if (event.data?.type === 'pushNotification') {
            dotNetRef.invokeMethodAsync(methodName, JSON.stringify(event.data.context));
        }
    });
    const context = new URL(window.location.href).searchParams.get('pushNotificationContext');
    if (context) {
        dotNetRef.invokeMethodAsync(methodName, context);
    }
}

export async function subscribeUserToPush(dotNetRef, methodName, serviceWorkerFileName, publicKey, notificationSetupData) {
    const reg = await registration();
    (reg.active ?? navigator.serviceWorker.controller)?.postMessage({ type: 'notificationSetup', data: JSON.parse(notificationSetupData) });
    let subscription = await reg.pushManager.getSubscription();
    if (!subscription) {
        subscription = await reg.pushManager.subscribe({ userVisibleOnly: true, applicationServerKey: urlBase64ToUint8Array(publicKey) });
    }
    await dotNetRef.invokeMethodAsync(methodName, JSON.stringify(subscription.toJSON()));
}

export async function unsubscribeUserFromPush() {
    const reg = await navigator.serviceWorker.getRegistration();
    const subscription = await reg?.pushManager.getSubscription();
    return subscription ? await subscription.unsubscribe() : false;
}

export async function handleChatServiceMessage(data) {
    await postToWorker({ type: 'chatService', data: JSON.parse(data) });
}

export async function handleCallServiceMessage(data) {
    await postToWorker({ type: 'callService', data: JSON.parse(data) });
}
