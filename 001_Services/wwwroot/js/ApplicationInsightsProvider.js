// Sends trace telemetry to the Application Insights ingestion endpoint named by the connection string.
const MaxQueued = 500;
const FlushMs = 5000;
const sessionId = crypto.randomUUID();
let config = null;
let user = {};
let queue = [];
let timer = null;

function parseConnectionString(cs) {
    const parts = Object.fromEntries(cs.split(';').filter(p => p.includes('=')).map(p => {
        const i = p.indexOf('=');
        return [p.slice(0, i).trim().toLowerCase(), p.slice(i + 1).trim()];
    }));
    const iKey = parts.instrumentationkey;
    if (!iKey) return null;
    const endpoint = (parts.ingestionendpoint ?? 'https://dc.services.visualstudio.com').replace(/\/+$/, '');
    return { iKey, url: endpoint + '/v2/track' };
}

function flush(useBeacon) {
    if (!config || queue.length === 0) return;
    const body = JSON.stringify(queue);
    queue = [];
    if (useBeacon && navigator.sendBeacon) {
        navigator.sendBeacon(config.url, new Blob([body], { type: 'application/json' }));
    } else {
        fetch(config.url, { method: 'POST', headers: { 'Content-Type': 'application/json' }, body, keepalive: true })
            .catch(e => console.warn('Telemetry not sent', e));
    }
}

export function startApplicationInsights(connectionString) {
    config = connectionString ? parseConnectionString(connectionString) : null;
    if (!config) {
        queue = [];
        return;
    }
    queue.forEach(e => e.iKey = config.iKey);
    clearInterval(timer);
    timer = setInterval(() => flush(false), FlushMs);
    window.addEventListener('pagehide', () => flush(true));
}

export function setAuthenticatedUserContext(authId, accountId) {
    user = { 'ai.user.authUserId': authId, 'ai.user.accountId': accountId };
}

export function clearAuthenticatedUserContext() {
    user = {};
}

export function trackTrace(message, severityLevel) {
    if (queue.length >= MaxQueued) queue.shift();
    queue.push({
        name: 'Microsoft.ApplicationInsights.Message',
        time: new Date().toISOString(),
        iKey: config?.iKey ?? '',
        tags: { 'ai.session.id': sessionId, 'ai.device.type': 'Browser', 'ai.operation.name': location.pathname, ...user },
        data: { baseType: 'MessageData', baseData: { ver: 2, message, severityLevel } }
    });
}
