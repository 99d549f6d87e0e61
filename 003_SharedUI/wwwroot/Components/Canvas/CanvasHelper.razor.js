// Tracks the size of a canvas container, its pointer input and animation frames for .NET.
function mouseArgs(e) {
    return {
        clientX: e.clientX, clientY: e.clientY, offsetX: e.offsetX, offsetY: e.offsetY,
        screenX: e.screenX, screenY: e.screenY, pageX: e.pageX, pageY: e.pageY,
        button: e.button, buttons: e.buttons, ctrlKey: e.ctrlKey, shiftKey: e.shiftKey, altKey: e.altKey, metaKey: e.metaKey,
        pointerType: e.pointerType ?? 'mouse', type: e.type
    };
}

export function initCanvas(id, dotNetRef) {
    const div = document.getElementById(id);
    if (!div) return null;
    const helper = { div, dotNetRef, frame: 0, rendering: false, handlers: [] };
    helper.observer = new ResizeObserver(() => {
        const r = div.getBoundingClientRect();
        dotNetRef.invokeMethodAsync('OnResizeAsync', Math.round(r.width), Math.round(r.height));
    });
    helper.observer.observe(div);
    const on = (event, method) => {
        const h = e => dotNetRef.invokeMethodAsync(method, mouseArgs(e));
        div.addEventListener(event, h);
        helper.handlers.push([event, h]);
    };
    on('click', 'OnClickAsync');
    on('pointerdown', 'OnMouseDownAsync');
    on('pointerup', 'OnMouseUpAsync');
    on('pointermove', 'OnMouseMoveAsync');
    div.style.touchAction = 'none';
    return helper;
}

export function startRendering(helper) {
    if (helper.rendering) return;
    helper.rendering = true;
    const loop = async timeStamp => {
        if (!helper.rendering) return;
        try {
            await helper.dotNetRef.invokeMethodAsync('OnRenderFrameAsync', timeStamp);
        } catch {
            helper.rendering = false;
            return;
        }
        helper.frame = requestAnimationFrame(loop);
    };
    helper.frame = requestAnimationFrame(loop);
}

export function stopRendering(helper) {
    helper.rendering = false;
    cancelAnimationFrame(helper.frame);
    helper.observer.disconnect();
    helper.handlers.forEach(([event, h]) => helper.div.removeEventListener(event, h));
    helper.handlers = [];
}
