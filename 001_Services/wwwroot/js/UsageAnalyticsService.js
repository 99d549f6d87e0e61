// Usage analytics: loads the Pendo agent for the configured key and starts or clears its session.
let agent;

function loadAgent(key) {
    agent ??= new Promise((resolve, reject) => {
        const script = document.createElement('script');
        script.src = `https://cdn.pendo.io/agent/static/${encodeURIComponent(key)}/pendo.js`;
        script.async = true;
        script.onload = () => resolve(window.pendo);
        script.onerror = () => { agent = undefined; reject(new Error('The usage analytics agent could not be loaded.')); };
        document.head.appendChild(script);
    });
    return agent;
}

export async function initializePendo(key, config) {
    const pendo = await loadAgent(key);
    pendo.initialize(JSON.parse(config));
}

export function clearSessionPendo() {
    window.pendo?.clearSession?.();
}
