// Lets the user drag an overlay paper around the window, keeping it inside the viewport.
let state = null;

function clamp(el, x, y) {
    const r = el.getBoundingClientRect();
    return [Math.min(Math.max(0, x), window.innerWidth - r.width), Math.min(Math.max(0, y), window.innerHeight - r.height)];
}

export function initialize(element, dotNetRef, methodName) {
    cleanUp();
    if (!element) return; // the overlay left the page before the module loaded
    const s = { element, dotNetRef, methodName, dragging: false, dx: 0, dy: 0 };
    const place = (x, y) => {
        [x, y] = clamp(element, x, y);
        element.style.position = 'fixed';
        element.style.left = x + 'px';
        element.style.top = y + 'px';
        element.style.right = 'auto';
        element.style.bottom = 'auto';
    };
    s.down = e => {
        if (e.button !== 0 || e.target.closest('button, a, input, textarea, select, video')) return;
        const r = element.getBoundingClientRect();
        s.dx = e.clientX - r.left;
        s.dy = e.clientY - r.top;
        s.dragging = true;
        element.setPointerCapture(e.pointerId);
        dotNetRef.invokeMethodAsync(methodName, true);
    };
    s.move = e => { if (s.dragging) place(e.clientX - s.dx, e.clientY - s.dy); };
    s.up = e => {
        if (!s.dragging) return;
        s.dragging = false;
        element.releasePointerCapture?.(e.pointerId);
        dotNetRef.invokeMethodAsync(methodName, false);
    };
    s.resize = () => {
        if (element.style.position === 'fixed') {
            const r = element.getBoundingClientRect();
            place(r.left, r.top);
        }
    };
    element.style.touchAction = 'none';
    element.addEventListener('pointerdown', s.down);
    element.addEventListener('pointermove', s.move);
    element.addEventListener('pointerup', s.up);
    element.addEventListener('pointercancel', s.up);
    window.addEventListener('resize', s.resize);
    state = s;
}

export function cleanUp() {
    if (!state) return;
    const { element, down, move, up, resize } = state;
    element.removeEventListener('pointerdown', down);
    element.removeEventListener('pointermove', move);
    element.removeEventListener('pointerup', up);
    element.removeEventListener('pointercancel', up);
    window.removeEventListener('resize', resize);
    state = null;
}
