// Keeps captured images of the session as object URLs, by image id.
class ImageCache {
    constructor() {
        this.images = new Map();
    }

    async addImageAsync(id, blobUrl, width, height) {
        const old = this.images.get(id);
        if (old && old.blobUrl !== blobUrl) URL.revokeObjectURL(old.blobUrl);
        this.images.set(id, { id, blobUrl, width, height });
    }

    async getImageAsync(id) {
        return this.images.get(id) ?? null;
    }

    async getCapturedImageBlobAsync(id) {
        const image = this.images.get(id);
        if (!image) return new Uint8Array(0);
        const response = await fetch(image.blobUrl);
        return new Uint8Array(await response.arrayBuffer());
    }

    updateCapturedImage(id, blobUrl) {
        const image = this.images.get(id);
        if (!image) {
            this.images.set(id, { id, blobUrl, width: 0, height: 0 });
            return;
        }
        if (image.blobUrl !== blobUrl) URL.revokeObjectURL(image.blobUrl);
        image.blobUrl = blobUrl;
    }

    clearCapturedImage(id) {
        const image = this.images.get(id);
        if (image) {
            URL.revokeObjectURL(image.blobUrl);
            this.images.delete(id);
        }
    }

    clearAllCapturedImages() {
        for (const id of [...this.images.keys()]) this.clearCapturedImage(id);
    }
}

export function createImageCache() {
    return new ImageCache();
}
