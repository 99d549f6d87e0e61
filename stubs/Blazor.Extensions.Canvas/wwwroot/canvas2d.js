// Stand-in for the Blazor.Extensions.Canvas package: applies batched 2D-context calls to a <canvas>.
export function apply(canvas, calls) {
    const ctx = canvas.getContext('2d');
    for (const [name, isProperty, args] of calls) {
        if (isProperty) {
            ctx[name] = args[0];
        } else {
            ctx[name](...args);
        }
    }
}

export function measureText(canvas, text) {
    return { width: canvas.getContext('2d').measureText(text).width };
}
