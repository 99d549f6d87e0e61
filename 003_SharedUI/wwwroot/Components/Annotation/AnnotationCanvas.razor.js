// Video events for the annotation canvas, and reading/drawing the canvas as an image.
export function ConnectLoadedMetadataEvent(video, dotNetRef, methodName) {
    const handler = () => dotNetRef.invokeMethodAsync(methodName, video.videoWidth, video.videoHeight);
    video.addEventListener('loadedmetadata', handler);
    if (video.readyState >= 1) handler();
    return { handler };
}

export function ConnectTimeUpdateEvent(video, dotNetRef, methodName) {
    let last = 0;
    const handler = () => {
        const now = performance.now();
        if (now - last < 500) return;
        last = now;
        const r = video.getBoundingClientRect();
        dotNetRef.invokeMethodAsync(methodName, Math.round(r.width), Math.round(r.height));
    };
    video.addEventListener('timeupdate', handler);
    return { handler };
}

export function ConnectResizeEvent(video, dotNetRef, methodName) {
    const handler = () => dotNetRef.invokeMethodAsync(methodName);
    video.addEventListener('resize', handler);
    const observer = new ResizeObserver(handler);
    observer.observe(video);
    return { handler, observer };
}

export function DisconnectVideoEvent(video, eventName, callback) {
    video?.removeEventListener(eventName, callback.handler);
    callback.observer?.disconnect();
}

export function ToDataURL(canvas, type, quality) {
    return canvas.toDataURL(type, quality);
}

export function ToBlobURL(canvas, type, quality) {
    return new Promise(resolve => canvas.toBlob(b => resolve(b ? URL.createObjectURL(b) : ''), type, quality));
}

function draw(canvas, image) {
    const ctx = canvas.getContext('2d');
    ctx.clearRect(0, 0, canvas.width, canvas.height);
    ctx.drawImage(image, 0, 0, canvas.width, canvas.height);
}

export function DrawURL(canvas, url) {
    return new Promise((resolve, reject) => {
        const image = new Image();
        image.crossOrigin = 'anonymous';
        image.onload = () => { draw(canvas, image); resolve(url); };
        image.onerror = () => reject(new Error('Image could not be loaded: ' + url));
        image.src = url;
    });
}

export async function DrawImage(canvas, image) {
    if (image instanceof HTMLImageElement && !image.complete) {
        await image.decode();
    }
    draw(canvas, image);
    return '';
}
