// Reads and releases object URLs created in the page.
export async function getDataAsync(objectUrl) {
    const response = await fetch(objectUrl);
    return new Uint8Array(await response.arrayBuffer());
}

export function revokeObjectUrl(objectUrl) {
    URL.revokeObjectURL(objectUrl);
}
