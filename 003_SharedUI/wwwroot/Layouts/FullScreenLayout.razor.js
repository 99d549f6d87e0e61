// Reports the viewport size to the layout now and whenever it changes.
export function initialize(dotNetRef, methodName) {
    const viewport = window.visualViewport;
    const report = () => dotNetRef.invokeMethodAsync(methodName,
        Math.round(viewport?.width ?? window.innerWidth), Math.round(viewport?.height ?? window.innerHeight));
    const callback = { report };
    window.addEventListener('resize', report);
    viewport?.addEventListener('resize', report);
    report();
    return callback;
}

export function cleanUp(callback) {
    window.removeEventListener('resize', callback.report);
    window.visualViewport?.removeEventListener('resize', callback.report);
}
