// Reports the page's visibility to .NET: the app is active while the page is visible.
export function initialize(dotNetRef, methodName) {
    document.addEventListener('visibilitychange', () =>
        dotNetRef.invokeMethodAsync(methodName, document.visibilityState === 'visible'));
    return document.visibilityState === 'visible';
}
