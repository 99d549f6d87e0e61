// Hides the image that the host page shows (element id "loading-image") while the app loads.
export function hideLoadingImage() {
    const image = document.getElementById('loading-image');
    if (image) {
        image.style.display = 'none';
    }
}
