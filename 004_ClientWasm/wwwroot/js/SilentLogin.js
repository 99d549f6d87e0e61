// Signs in again without leaving the page: runs the BFF login in a hidden frame and reports a new session.
let callback = null;
let pending = null;

export function initialize(dotNetRef, methodName) {
    callback = { dotNetRef, methodName };
    return null;
}

async function isLoggedIn() {
    const response = await fetch('bff/user?slide=false', { headers: { 'X-CSRF': '1' }, credentials: 'same-origin' });
    return response.ok;
}

export function silentLogin() {
    if (window !== window.top || pending) {
        return pending;
    }
    pending = new Promise(resolve => {
        const frame = document.createElement('iframe');
        frame.style.display = 'none';
        const done = async () => {
            clearTimeout(timer);
            frame.remove();
            let ok = false;
            try { ok = await isLoggedIn(); } catch { ok = false; }
            if (ok && callback) {
                await callback.dotNetRef.invokeMethodAsync(callback.methodName);
            }
            pending = null;
            resolve(ok);
        };
        const timer = setTimeout(done, 10000);
        frame.addEventListener('load', done, { once: true });
        frame.src = 'bff/login?prompt=none&returnUrl=' + encodeURIComponent('/js/silent-login-done.txt');
        document.body.appendChild(frame);
    });
    return pending;
}
