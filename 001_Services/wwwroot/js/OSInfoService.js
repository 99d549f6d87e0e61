// Tells the operating system the browser runs on, and whether the app runs installed (PWA).
const ua = navigator.userAgent;
const platform = navigator.userAgentData?.platform ?? navigator.platform ?? '';
const touchMac = /Macintosh/.test(ua) && navigator.maxTouchPoints > 1;

export const isIOS = () => /iPhone|iPad|iPod/.test(ua) || touchMac;
export const isMacOS = () => /Mac/.test(platform) && !isIOS();
export const isAndroid = () => /Android/i.test(ua);
export const isWindows = () => /Win/.test(platform);
export const isPwa = () => window.matchMedia('(display-mode: standalone)').matches || navigator.standalone === true;

export function getIOSVersion() {
    const m = ua.match(/OS (\d+)_(\d+)(?:_(\d+))?/) ?? (touchMac ? ua.match(/Version\/(\d+)\.(\d+)(?:\.(\d+))?/) : null);
    return m ? [m[1], m[2], m[3] ?? '0'].join('.') : '';
}
