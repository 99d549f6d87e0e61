// Reads the device position through the browser's geolocation API.
export function getLocation() {
    return new Promise((resolve, reject) => {
        if (!navigator.geolocation) {
            reject(new Error('Geolocation is not supported.'));
            return;
        }
        navigator.geolocation.getCurrentPosition(
            p => resolve({
                latitude: p.coords.latitude,
                longitude: p.coords.longitude,
                altitude: p.coords.altitude,
                horizontalAccuracy: p.coords.accuracy,
                verticalAccuracy: p.coords.altitudeAccuracy,
                course: p.coords.heading,
                speed: p.coords.speed
            }),
            e => reject(new Error(e.message)),
            { enableHighAccuracy: true, timeout: 15000, maximumAge: 60000 });
    });
}
