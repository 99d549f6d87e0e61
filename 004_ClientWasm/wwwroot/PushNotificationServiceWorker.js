// Service worker for web push: shows the notifications the push service delivers and hands a clicked one to the app.
const state = { notificationIcon: '', chatReady: false, currentChatThreadId: '', callReady: false, isCallActive: false };

self.addEventListener('install', () => self.skipWaiting());
self.addEventListener('activate', event => event.waitUntil(self.clients.claim()));

self.addEventListener('message', event => {
    const { type, data } = event.data ?? {};
    if (type === 'notificationSetup') {
        state.notificationIcon = data?.notificationIcon ?? '';
    } else if (type === 'chatService') {
        if (data?.chatServiceState) state.chatReady = data.chatServiceState.isReady;
        if (data?.currentChatThread) state.currentChatThreadId = data.currentChatThread.currentChatThreadId ?? '';
    } else if (type === 'callService') {
        if (data?.callServiceState) state.callReady = data.callServiceState.isReady;
        if (data?.activeCallState) state.isCallActive = data.activeCallState.isCallActive;
    }
});

async function visibleClients() {
    const all = await self.clients.matchAll({ type: 'window', includeUncontrolled: true });
    return all.filter(c => c.visibilityState === 'visible');
}

self.addEventListener('push', event => {
    let payload = {};
    try { payload = event.data?.json() ?? {}; } catch { payload = { body: event.data?.text() ?? '' }; }
    const context = payload.context ?? payload.data ?? payload;
    event.waitUntil((async () => {
        const visible = await visibleClients();
        const threadId = context.chatThreadId ?? context.ChatThreadId;
        if (visible.length > 0) {
            // The app is open: it handles the notification itself, unless it is for the chat already on screen.
            if (!(threadId && threadId === state.currentChatThreadId)) {
                visible.forEach(c => c.postMessage({ type: 'pushNotification', context }));
            }
            return;
        }
        await self.registration.showNotification(payload.title ?? 'Selrodex', {
            body: payload.body ?? payload.message ?? '',
            icon: state.notificationIcon || undefined,
            tag: threadId ?? payload.tag,
            data: context
        });
    })());
});

self.addEventListener('notificationclick', event => {
    event.notification.close();
    const context = event.notification.data ?? {};
    event.waitUntil((async () => {
        const all = await self.clients.matchAll({ type: 'window', includeUncontrolled: true });
        const client = all.find(c => new URL(c.url).origin === self.location.origin);
        if (client) {
            await client.focus();
            client.postMessage({ type: 'pushNotification', context });
        } else {
            const url = new URL(self.registration.scope);
            url.searchParams.set('pushNotificationContext', JSON.stringify(context));
            await self.clients.openWindow(url.toString());
        }
    })());
});
